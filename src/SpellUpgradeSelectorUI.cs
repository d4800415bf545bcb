/*
 * Lets the player choose one upgrade from a list. Show clones a button per upgrade and links them
 * for vertical navigation. It waits until a click sets SelectedUpgrade, then destroys the buttons
 * and hides. Callers yield on Show and read SelectedUpgrade afterwards.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class SpellUpgradeSelectorUI : UIContext
{
    /// <summary>
    /// NonSerialized keeps Unity from saving this field with the component, so it is set only at
    /// runtime.
    /// </summary>
    [System.NonSerialized]
    public SpellUpgrade SelectedUpgrade;
    public SpellUpgradeSelectorButtonUI ButtonPrefab;
    public Transform ButtonRoot;
    private static SpellUpgradeSelectorUI _instance;

    /// <summary>
    /// Looks up the scene instance with FindObjectOfType on first access and caches it. Later calls
    /// reuse the cached instance until it becomes null.
    /// </summary>
    public static SpellUpgradeSelectorUI Instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<SpellUpgradeSelectorUI>();
            return _instance;
        }
    }

    private void Update()
    {
        // UpdateFade runs every frame with a speed of 5, and focus is forced onto a child while
        // visible.
        UpdateFade(5f);
        if (isVisible)
            ForceChildSelected();
    }

    public IEnumerator Show(Spell spell, SpellUpgrade[] upgrades)
    {
        SelectedUpgrade = null;
        // With no upgrades the coroutine ends at once, and SelectedUpgrade stays null.
        if (upgrades.Length == 0)
        {
            yield break;
        }
        var buttons = new System.Collections.Generic.List<SpellUpgradeSelectorButtonUI>();
        ButtonPrefab.gameObject.SetActive(false);
        foreach (var upgrade in upgrades)
        {
            var _upgrade = upgrade;
            var button = Instantiate(ButtonPrefab, ButtonRoot);
            button.Initialize(upgrade);
            button.gameObject.SetActive(true);
            button.Button.onClick.AddListener(() =>
            {
                SelectedUpgrade = _upgrade;
            });
            buttons.Add(button);
        }
        UIUtils.VerticalNavigation(buttons.Select(b => b.Button).ToArray(), true);
        Show();
        // The loop polls once per frame. It ends only when a button click assigns SelectedUpgrade.
        while (SelectedUpgrade == null)
            yield return null;
        Debug.Log($"Selected Upgrade: {SelectedUpgrade.Name}");
        foreach (var button in buttons)
        {
            // The clones are destroyed after each pick, so the next Show starts from an empty
            // ButtonRoot.
            Destroy(button.gameObject);
        }
        Hide();
    }
}
