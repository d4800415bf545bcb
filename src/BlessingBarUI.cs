/*
 * Keeps a row of blessing icons in step with PlayerBlessings. Start subscribes to the add, remove,
 * level-up and slot events, then creates icons for blessings that already exist. Each handler
 * creates, destroys or refreshes the matching child icon, then UpdateUI redraws the count text.
 * IconsChanged fires after an icon is created or destroyed.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class BlessingBarUI : MonoBehaviour {
    public BlessingIconUI IconPrefab;
    public PlayerBlessings PlayerBlessings;
    public TextMeshProUGUI Text;

    public event Action IconsChanged;

    void Start() {
        PlayerBlessings.BlessingAdded += OnBlessingAdded;
        PlayerBlessings.BlessingRemoved += OnBlessingRemoved;
        PlayerBlessings.BlessingLeveledUp += OnBlessingLeveledUp;
        PlayerBlessings.SlotsAdded += OnSlotsAdded;
        
        // Replays existing blessings through the same handler, so blessings added before Start
        // still get icons.
        foreach (var blessing in PlayerBlessings.Blessings) {
            OnBlessingAdded(blessing);
        }
        
        UpdateUI();
    }

    private void OnSlotsAdded(int obj) {
        UpdateUI();
    }

    void UpdateUI() {
        Text.enabled = PlayerBlessings.Count > 0;
        // The count turns pink once the bar is full and stays cyan otherwise; for example, 3/3 is
        // pink and 2/3 is cyan.
        Text.color = PlayerBlessings.Count >= PlayerBlessings.MaxBlessings ? ColorUtils.Pink : ColorUtils.Cyan;
        Text.text = $"{PlayerBlessings.Count}/{PlayerBlessings.MaxBlessings}";

        var icons = GetComponentsInChildren<BlessingIconUI>();
        foreach (var icon in icons) {
            icon.UpdateUI();
        }
        UIUtils.UpdateCanvases(transform);
    }

    private void OnBlessingAdded(Blessing blessing) {
        var icon = Instantiate(IconPrefab, Vector3.zero, Quaternion.identity, transform);
        icon.gameObject.SetActive(true);
        icon.Initialize(blessing);
        
        IconsChanged?.Invoke();
        
        UpdateUI();
    }

    private void OnBlessingRemoved(Blessing blessing) {
        // Matches icons by blessing reference. If no icon matches, the event is ignored.
        var icon = GetComponentsInChildren<BlessingIconUI>()
            .Where(icon => icon.Blessing == blessing)
            .FirstOrDefault();

        if (icon == null) {
            return;
        }
        
        // Destroy takes effect at the end of the frame, so the UpdateUI call below still finds
        // this icon among the children.
        Destroy(icon.gameObject);
        IconsChanged?.Invoke();
        UpdateUI();
    }
    
    private void OnBlessingLeveledUp(Blessing blessing) {
        var icon = GetComponentsInChildren<BlessingIconUI>()
            .Where(icon => icon.Blessing == blessing)
            .FirstOrDefault();

        if (icon == null) {
            return;
        }
        
        icon.UpdateUI();
        UpdateUI();
    }
}
