/*
 * Runs the pausable spells-and-blessings panel. The Spells input opens it when no other context is
 * current and the player can act, and Spells or Cancel closes it. Opening pauses the game through
 * GameManager, keyed by this object, and lets the bars take pointer input. Closing undoes that.
 * Gamepad navigation is rebuilt on open, when blessing icons change, and around drags. In debug
 * mode an IMGUI overlay lets each equipped spell's upgrades be levelled.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CharacterDetailsUI : UIContext
{
	public SpellBarUI SpellBar;
	public BlessingBarUI Blessings;
	public Image Darkness;

	private bool isDragging;

	private void Start()
	{
		// During a drag, navigation is rebuilt without the link from the spell bar to the
		// blessings. The link comes back when the drag ends.
		this.Blessings.IconsChanged += delegate()
		{
			this.SetupNavigation(true);
		};
		this.SpellBar.DragHandler.DragStarted += delegate(DragItem di)
		{
			this.SetupNavigation(false);
		};
		this.SpellBar.DragHandler.DragEnded += delegate(DragItem di)
		{
			this.SetupNavigation(true);
		};
		foreach (DragTarget dragTarget in this.SpellBar.DragHandler.Targets)
		{
			dragTarget.Focused += new Action<DragTarget>(this.OnDragTargetFocused);
			dragTarget.Defocused += new Action<DragTarget>(this.OnDragTargetDefocused);
		}
		this.SetupNavigation(true);
		CanvasGroup spellBarGroup = this.SpellBar.GetComponent<CanvasGroup>();
		CanvasGroup blessingsGroup = this.Blessings.GetComponent<CanvasGroup>();
		// Both bars start out ignoring raycasts, so pointers cannot reach them until Show turns
		// raycasts on.
		spellBarGroup.blocksRaycasts = false;
		blessingsGroup.blocksRaycasts = false;
	}

	private void OnDragTargetFocused(DragTarget dragTarget)
	{
		// Empty slots get no tooltip, and no tooltip appears while an item is being dragged.
		if (dragTarget.Item == null || this.SpellBar.DragHandler.CurrentlyDragged != null)
		{
			return;
		}
		dragTarget.Item.GetComponent<SpellBarIconUI>().ShowTooltip();
	}

	private void OnDragTargetDefocused(DragTarget dragTarget)
	{
		if (dragTarget.Item == null)
		{
			return;
		}
		this.SpellBar.HideTooltips();
	}

	public void SetupNavigation(bool connect = true)
	{
		// Chains the spell targets left to right, then the blessings sorted by screen x. If
		// connect is set, it links the last spell target to the first blessing. With no blessings
		// it stops after the spell bar.
		Selectable[] spellTargets = this.SpellBar.DragHandler.Targets.ToArray<Selectable>();
		UIUtils.HorizontalNavigation(spellTargets, true, false);
		Selectable[] blessingSelectables = (from bi in this.Blessings.transform.GetComponentsInChildren<Selectable>()
			orderby bi.transform.position.x
			select bi).ToArray<Selectable>();
		if (blessingSelectables.Count<Selectable>() == 0)
		{
			return;
		}
		UIUtils.HorizontalNavigation(blessingSelectables, true, false);
		if (!connect)
		{
			return;
		}
		UIUtils.ConnectButtonsLR(this.SpellBar.DragHandler.Targets.Last<DragTarget>(), blessingSelectables.First<Selectable>());
	}

	private void Update()
	{
		// The overlay eases toward 80% black while visible and toward clear otherwise. It uses
		// unscaled time so the fade keeps running whatever the time scale is.
		this.Darkness.color = Color.Lerp(this.Darkness.color, this.isVisible ? new Color(0f, 0f, 0f, 0.8f) : Color.clear, Time.unscaledDeltaTime * 10f);
		if (base.IsCurrentContext)
		{
			this.ForceChildSelected();
		}
		// The return stops the same press that opened the panel from also reaching the close check
		// below.
		if (!base.IsCurrentContext && Singleton<UIManager>.Instance.CurrentContext == null && Singleton<RunManager>.Instance.Player.CanAct)
		{
			if (Singleton<InputManager>.Instance.Actions.UI.Spells.WasPerformedThisFrame())
			{
				this.Show();
				return;
			}
		}
		if (base.IsCurrentContext && (Singleton<InputManager>.Instance.Actions.UI.Spells.WasPerformedThisFrame() || Singleton<InputManager>.Instance.Actions.UI.Cancel.WasPerformedThisFrame()))
		{
			this.Hide();
		}
	}

	public override void Show()
	{
		base.Show();
		this.SpellBar.DragHandler.CancelDrag();
		// Pause and the Unpause in Hide both pass this gameObject, so each open is matched by one
		// release.
		Singleton<GameManager>.Instance.Pause(base.gameObject);
		CanvasGroup spellBarGroup = this.SpellBar.GetComponent<CanvasGroup>();
		CanvasGroup blessingsGroup = this.Blessings.GetComponent<CanvasGroup>();
		spellBarGroup.blocksRaycasts = true;
		blessingsGroup.blocksRaycasts = true;
		this.SetupNavigation(true);
	}

	public override void Hide()
	{
		CanvasGroup spellBarGroup = this.SpellBar.GetComponent<CanvasGroup>();
		CanvasGroup blessingsGroup = this.Blessings.GetComponent<CanvasGroup>();
		spellBarGroup.blocksRaycasts = false;
		blessingsGroup.blocksRaycasts = false;
		this.SpellBar.HideTooltips();
		// Clearing the selection stops a gamepad selection from staying on a hidden control.
		Singleton<UIManager>.Instance.EventSystem.SetSelectedGameObject(null);
		Singleton<UIManager>.Instance.RemoveContext(this);
		this.isVisible = false;
		this.AllowInput = false;
		this.SpellBar.DragHandler.CancelDrag();
		Singleton<GameManager>.Instance.Unpause(base.gameObject);
	}

	private void OnGUI()
	{
		// The overlay is drawn only in debug mode while the panel is visible.
		if (!Singleton<Settings>.Instance.DebugMode.Value || !this.isVisible)
		{
			return;
		}
		float columnWidth = 200f;
		GUILayout.BeginVertical(Array.Empty<GUILayoutOption>());
		GUILayout.Space(200f);
		GUILayout.BeginHorizontal(Array.Empty<GUILayoutOption>());
		// Centres five 200-pixel columns. For example, on a 1920-pixel screen each side gets (1920
		// − 1000) / 2 = 460.
		GUILayout.Space((Screen.width - columnWidth * 5f) / 2f);
		foreach (ComposedSpell composedSpell in Singleton<RunManager>.Instance.Player.Spells.Spells)
		{
			GUILayout.BeginVertical(new GUILayoutOption[] { GUILayout.Width(columnWidth) });
			if (composedSpell != null)
			{
				GUILayout.Label(composedSpell.ShopItem.Name, Array.Empty<GUILayoutOption>());
				foreach (SpellUpgrade upgrade in composedSpell.Spell.Upgrades)
				{
					if (GUILayout.Button(string.Format("{0} ({1})", upgrade.Name, upgrade.Level), Array.Empty<GUILayoutOption>()))
					{
						// Any upgrade levelled here marks the whole run as cheated.
						Singleton<RunManager>.Instance.CheatedRun = true;
						upgrade.LevelUp();
					}
				}
			}
			else
			{
				GUILayout.Label("Unequipped", Array.Empty<GUILayoutOption>());
			}
			GUILayout.EndVertical();
		}
		GUILayout.Space((Screen.width - columnWidth * 5f) / 2f);
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();
	}

}
