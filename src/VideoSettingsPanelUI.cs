/*
 * Video settings panel that lists every supported resolution in a dropdown, switches between full
 * screen and windowed, and binds five rendering-quality toggles to their settings. Each control
 * starts from the current value and writes back on change. Base initialization runs last, after
 * all controls are wired.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using TMPro;

public class VideoSettingsPanelUI : BaseSectionPanelUI
{
    public Toggle FullScreenToggle;
    public TMP_Dropdown ResolutionDropdown;

    public Toggle QualitySSAOToggle;
    public Toggle QualityShadowsToggle;
    public Toggle QualityRimLightToggle;
    public Toggle QualityColorGradeToggle;
    public Toggle QualityDamageNumbersToggle;

    public override void Initialize(SectionsUI sectionsUI, Button sectionButton)
    {
        var resolutions = Screen.resolutions;

        ResolutionDropdown.ClearOptions();

        var resolutionIndex = 0;
        // Option index equals the index into resolutions, which the change listener relies on.
        foreach (var resolution in resolutions)
        {
            ResolutionDropdown.options.Add(new TMP_Dropdown.OptionData(resolution.ToString()));

            // Preselects the entry whose width, height and refresh rate all match the current
            // mode; if several match, the last wins. The listener is added afterwards, so this
            // preselection does not write the setting.
            if (resolution.width == Screen.currentResolution.width && resolution.height == Screen.currentResolution.height && resolution.refreshRate == Screen.currentResolution.refreshRate)
            {
                ResolutionDropdown.value = resolutionIndex;
            }

            resolutionIndex++;
        }

        ResolutionDropdown.onValueChanged.AddListener((int index) => Singleton<Settings>.Instance.Resolution.Value = resolutions[index]);

        // Any window mode other than FullScreen shows unchecked, and unchecking always selects
        // Windowed.
        FullScreenToggle.isOn = Singleton<Settings>.Instance.WindowMode.Value == WindowMode.FullScreen;

        FullScreenToggle.onValueChanged.AddListener((bool isOn) => Singleton<Settings>.Instance.WindowMode.Value = isOn ? WindowMode.FullScreen : WindowMode.Windowed);

        var toggles = new (Toggle toggle, Modifiable<bool> setting)[]
        {
            (QualitySSAOToggle, Singleton<Settings>.Instance.QualitySSAO),
            (QualityShadowsToggle, Singleton<Settings>.Instance.QualityShadows),
            (QualityRimLightToggle, Singleton<Settings>.Instance.QualityRimLight),
            (QualityColorGradeToggle, Singleton<Settings>.Instance.QualityColorGrade),
            (QualityDamageNumbersToggle, Singleton<Settings>.Instance.QualityDamageNumbers),
        };

        foreach (var (toggle, setting) in toggles)
        {
            toggle.isOn = setting.Value;
            // Each lambda captures its own setting from the deconstructed tuple.
            toggle.onValueChanged.AddListener((isOn) => setting.Value = isOn);
        }

        base.Initialize(sectionsUI, sectionButton);
    }
}
