/*
 * General settings panel that fills the language dropdown, screen-shake slider and two toggles
 * from the current settings. Each control writes back to its setting on change. The dropdown's
 * option index is mapped to the Language enum through the enum's declaration order, which both the
 * fill loop and the two helpers use.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Linq;

public class GeneralSettingPanelUI : BaseSectionPanelUI
{
    public TMP_Dropdown LanguageDropdown;
    public Slider ScreenshakeSlider;
    public TextMeshProUGUI ScreenshakeSliderValue;
    public Toggle OnlineLeaderboardsToggle;
    public Toggle ShowIntroToggle;

    public override void Initialize(SectionsUI sectionsUI, Button sectionButton)
    {
        base.Initialize(sectionsUI, sectionButton);
        LanguageDropdown.ClearOptions();
        // Options are added in Enum.GetValues order, the same order OnLanguageChanged and
        // GetLanguageIndex use, so option i always means the i-th enum value.
        foreach (Language value in Enum.GetValues(typeof(Language)))
        {
            // Each label key is the prefix followed by the enum value's name.
            var key = $"settings_language_{value}";
            LanguageDropdown.options.Add(new TMP_Dropdown.OptionData(Singleton<LocalizationManager>.Instance.Get(key)));

        }

        // SetValueWithoutNotify keeps OnLanguageChanged from firing during setup. The caption is
        // set by hand from the same key the option uses.
        LanguageDropdown.SetValueWithoutNotify(GetLanguageIndex(Singleton<Settings>.Instance.Language.Value));
        LanguageDropdown.captionText.text = Singleton<LocalizationManager>.Instance.Get($"settings_language_{Singleton<Settings>.Instance.Language.Value}");
        LanguageDropdown.onValueChanged.AddListener(OnLanguageChanged);

        ScreenshakeSlider.value = Singleton<Settings>.Instance.ScreenShake.Value;
        ScreenshakeSliderValue.text = NumberUtils.AsPercent(ScreenshakeSlider.value);
        ScreenshakeSlider.onValueChanged.AddListener((float v) =>
        {
            Singleton<Settings>.Instance.ScreenShake.Value = v;
            ScreenshakeSliderValue.text = NumberUtils.AsPercent(v);
        });

        OnlineLeaderboardsToggle.isOn = Singleton<Settings>.Instance.AutomaticallySubmitScore.Value;
        // Mirrors changes made elsewhere back into the toggle, such as ResultsPanelUI turning
        // auto-submit on after a manual submit. Without notify, so the toggle's listener does not
        // write the setting again.
        Singleton<Settings>.Instance.AutomaticallySubmitScore.Modified += (isOn) => OnlineLeaderboardsToggle.SetIsOnWithoutNotify(Singleton<Settings>.Instance.AutomaticallySubmitScore.Value);
        OnlineLeaderboardsToggle.onValueChanged.AddListener((bool isOn) => Singleton<Settings>.Instance.AutomaticallySubmitScore.Value = isOn);

        ShowIntroToggle.isOn = Singleton<Settings>.Instance.ShowIntro.Value;
        ShowIntroToggle.onValueChanged.AddListener((bool isOn) => Singleton<Settings>.Instance.ShowIntro.Value = isOn);
    }

    private void OnLanguageChanged(int index)
    {
        var language = ((Language[])Enum.GetValues(typeof(Language)))[index];
        Singleton<Settings>.Instance.Language.Value = language;
    }

    private int GetLanguageIndex(Language language)
    {
        // Returns -1 when the language is not among the enum values.
        return Enum.GetValues(typeof(Language)).Cast<Language>().ToList().IndexOf(language);
    }
}
