/*
 * Debug section panel kept out of page cycling by Hidden. It binds three debug toggles to their
 * settings and creates one shop button per shop item. Only while the panel is active does it
 * listen to the player's change event, refreshing every shop button's texts when it fires.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;

public class DebugPanelUI : BaseSectionPanelUI
{
    public Toggle DebugModeToggle;
    public Toggle ShowFPSToggle;
    public Toggle ShowFPSGraphsToggle;
    public DebugShopButtonUI DebugShopButtonUIPrefab;
    public Transform ShopRoot;

    private System.Collections.Generic.List<DebugShopButtonUI> shopButtons;

    public override void Initialize(SectionsUI sectionsUI, Button sectionButton)
    {
        base.Initialize(sectionsUI, sectionButton);

        // Set after base.Initialize, so paging in SectionsUI skips this panel.
        Hidden = true;

        // Each toggle starts from its setting and writes back on every change. The tuple
        // deconstruction gives each lambda its own setting.
        foreach (var (toggle, setting) in new (Toggle toggle, Modifiable<bool> setting)[] { (DebugModeToggle, Singleton<Settings>.Instance.DebugMode),
            (ShowFPSToggle, Singleton<Settings>.Instance.ShowFPS), (ShowFPSGraphsToggle, Singleton<Settings>.Instance.ShowFPSGraphs) })
        {
            toggle.isOn = setting.Value;
            toggle.onValueChanged.AddListener((isOn) => setting.Value = isOn);
        }

        shopButtons = Singleton<ShopItemManager>.Instance.Items.Select(item =>
        {
            var button = Instantiate(DebugShopButtonUIPrefab, ShopRoot);
            button.Initialize(item);
            return button;
        }).ToList();
    }

    public override void Activate()
    {
        base.Activate();

        // Paired with the unsubscribe in Deactivate; the two must stay balanced so the handler is
        // attached at most once.
        Singleton<RunManager>.Instance.Player.SomethingChanged += OnPlayerSomethingChanged;
    }
    public override void Deactivate()
    {
        base.Deactivate();

        Singleton<RunManager>.Instance.Player.SomethingChanged -= OnPlayerSomethingChanged;
    }

    private void OnPlayerSomethingChanged()
    {
        foreach (var button in shopButtons)
        {
            button.UpdateTexts();
        }
    }
}
