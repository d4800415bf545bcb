/*
 * Tabbed UI context whose panels are the BaseSectionPanelUI components under it, each given an
 * icon button at Start. While it is the current context it pages left and right through non-hidden
 * panels, moves off a panel that became hidden, and runs CancelAction on cancel. Show reopens the
 * last panel passed to ActivatePanel, or the first panel, and enables an audio low-pass. Hide
 * deactivates every panel and disables the low-pass.
 */
using UnityEngine;
using UnityEngine.UI;

public class SectionsUI : UIContext
{
    public BaseSectionPanelUI[] Panels { get; private set; }
    public Transform IconRoot;
    public Button SectionIconButtonPrefab;

    public LerpScaleToOne PageLeftButton;
    public LerpScaleToOne PageRightButton;
    
    /// <summary>
    /// Set only through ActivatePanel; Update reads it whenever this is the current context.
    /// </summary>
    BaseSectionPanelUI currentPanel;

    public virtual void Start()
    {
        // Hierarchy order sets both the icon order and the paging order.
        Panels = GetComponentsInChildren<BaseSectionPanelUI>();

        foreach (var section in Panels)
        {
            var button = Instantiate(SectionIconButtonPrefab, IconRoot);
            button.gameObject.SetActive(true);
            button.image.sprite = section.InactiveIcon;
            section.Initialize(this, button);
        }

        // The prefab is switched off only after cloning; the clones were switched on above.
        SectionIconButtonPrefab.gameObject.SetActive(false);
    }

    private int GetCurrentPanelIndex()
    {
        // Returns -1 when no panel is active. PageRight then starts at index 0.
        for (int i = 0; i < Panels.Length; i++)
        {
            if (Panels[i].IsActive)
            {
                return i;
            }
        }

        return -1;
    }

    public void ActivatePanel(BaseSectionPanelUI panel)
    {
        if (!isVisible)
            Show();
        currentPanel = panel;
    }

    public virtual void Update()
    {
        // Fading runs every frame, even when another context is current.
        UpdateFade(10);

        if (!IsCurrentContext)
        {
            return;
        }

        // Moves off a panel that became hidden, such as the pause panel outside a level.
        if (currentPanel.Hidden)
        {
            PageRight();
        }

        if (Singleton<InputManager>.Instance.Actions.UI.PageLeft.WasPressedThisFrame())
        {
            PageLeft();
        }

        if (Singleton<InputManager>.Instance.Actions.UI.PageRight.WasPressedThisFrame())
        {
            PageRight();
        }

        if (Singleton<InputManager>.Instance.Actions.UI.Cancel.WasPressedThisFrame())
        {
            Debug.Log("CancelAction");
            CancelAction();
        }
    }

    public virtual void CancelAction()
    {
        Hide();
    }

    /// <summary>
    /// Stays on the current panel when every panel is hidden.
    /// </summary>
    private void PageLeft()
    {
        if (System.Array.TrueForAll(Panels, p => p.Hidden))
            return;
        // Example: with four panels, current 0 and panel 3 hidden, the index goes 0 → -1 → 3
        // (hidden) → 2, and panel 2 opens.
        int index = GetCurrentPanelIndex();
        do
        {
            index -= 1;
            if (index < 0)
            {
                index += Panels.Length;
            }
        } while (Panels[index].Hidden);

        PageLeftButton.Nudge();
        Panels[index].Activate();
    }

    private void PageRight()
    {
        if (System.Array.TrueForAll(Panels, p => p.Hidden))
            return;
        int index = GetCurrentPanelIndex();
        do
        {
            // Example: with three panels and index 2, the next index wraps to 0.
            index = (index + 1) % Panels.Length;
        } while (Panels[index].Hidden);

        PageRightButton.Nudge();
        Panels[index].Activate();
    }

    public override void Show()
    {
        base.Show();

        if (currentPanel != null)
        {
            currentPanel.Activate();
        }
        else
        {
            // With no earlier panel, the first panel in hierarchy order opens.
            Panels[0].Activate();
        }

        // Passes this as the owner; Hide disables the low-pass with the same owner.
        Singleton<AudioMixerManager>.Instance.EnableLowPass(this);
    }

    public override void Hide()
    {
        base.Hide();

        foreach (var panel in Panels)
        {
            panel.Deactivate();
        }

        Singleton<AudioMixerManager>.Instance.DisableLowPass(this);
    }

    public void SetHidden(BaseSectionPanelUI panel, bool value)
    {
        // Hides or shows the panel's icon. Hiding the panel currently on screen pages left to a
        // visible neighbour.
        panel.SectionButton.gameObject.SetActive(!value);
        if (value && panel.IsActive && IsCurrentContext)
        {
            PageLeft();
        }
    }
}
