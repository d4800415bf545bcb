/*
 * Base for a tabbed section panel. Initialize ties a tab button to Activate, and Activate asks
 * SectionsUI to show this panel, swaps the tab icon, drives the animator's IsActive flag and
 * deactivates every other panel in SectionsUI.Panels. While the panel is active, Update remembers
 * the last selected control inside it and reselects that control whenever nothing is selected, so
 * focus returns to the same control when the section is reopened.
 */
using UnityEngine;
using UnityEngine.UI;

public class BaseSectionPanelUI : MonoBehaviour
{
	public Sprite ActiveIcon;
	public Sprite InactiveIcon;
	public bool IsActive { get; private set; }
	public Button SectionButton { get; set; }
	public CanvasGroup CanvasGroup { get; private set; }
	public SectionsUI SectionsUI { get; private set; }

	private Animator animator;
	protected GameObject lastSelected;

	private bool hidden;
	public bool Hidden
	{
		get => hidden;
		set
		{
			// Only a real change is forwarded to SectionsUI, so assigning the same value again
			// sends no second notice.
			if (hidden == value)
				return;
			hidden = value;
			SectionsUI.SetHidden(this, value);
		}
	}

	public virtual void Initialize(SectionsUI sectionsUI, Button sectionButton)
	{
		CanvasGroup = GetComponent<CanvasGroup>();
		animator = GetComponent<Animator>();
		SectionButton = sectionButton;
		SectionsUI = sectionsUI;

		sectionButton.onClick.AddListener(delegate
		{
			this.Activate();
		});

		transform.localPosition = Vector3.zero;
		// Default focus is the first Selectable child, or null when the panel has none.
		lastSelected = GetComponentInChildren<Selectable>()?.gameObject;
	}

	public virtual void Activate()
	{
		SectionsUI.ActivatePanel(this);

		IsActive = true;
		SectionButton.image.sprite = ActiveIcon;
		animator.SetBool("IsActive", true);
		SectionButton.GetComponent<LerpScaleToOne>()?.Nudge();

		UIManager.Instance.EventSystem.SetSelectedGameObject(lastSelected);

		foreach (BaseSectionPanelUI sectionPanelUI in SectionsUI.Panels)
		{
			if (sectionPanelUI != this)
				sectionPanelUI.Deactivate();
		}
	}

	public virtual void Deactivate()
	{
		IsActive = false;
		animator.SetBool("IsActive", false);
		SectionButton.image.sprite = InactiveIcon;
	}

	public virtual void Update()
	{
		if (!IsActive)
			return;

		GameObject currentSelectedGameObject = UIManager.Instance.EventSystem.currentSelectedGameObject;
		if (currentSelectedGameObject != null)
		{
			if (currentSelectedGameObject != lastSelected && currentSelectedGameObject.transform.IsChildOf(transform))
			{
				lastSelected = currentSelectedGameObject;
			}
		}

		if (currentSelectedGameObject == null && lastSelected != null)
			UIManager.Instance.EventSystem.SetSelectedGameObject(lastSelected);
	}
}
