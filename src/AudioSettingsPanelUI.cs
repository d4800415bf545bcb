/*
 * Binds three volume sliders to the matching Settings values, with a percent label beside each.
 * The panel reuses the section activation from its base class and adds only this two-way sync.
 */
using TMPro;
using UnityEngine.UI;

public class AudioSettingsPanelUI : BaseSectionPanelUI
{
	public Slider MasterSlider;
	public TextMeshProUGUI MasterSliderValue;
	public Slider SoundEffectsSlider;
	public TextMeshProUGUI SoundEffectsSliderValue;
	public Slider MusicSlider;
	public TextMeshProUGUI MusicSliderValue;

	public override void Initialize(SectionsUI sectionsUI, Button sectionButton)
	{
		base.Initialize(sectionsUI, sectionButton);

		// Sliders and labels are filled before any listener is added. Setting value raises
		// onValueChanged, so doing it here writes nothing back to Settings.
		MasterSlider.value = Settings.Instance.MasterVolume.Value;
		SoundEffectsSlider.value = Settings.Instance.SoundEffectsVolume.Value;
		MusicSlider.value = Settings.Instance.MusicVolume.Value;
		MasterSliderValue.text = Settings.Instance.MasterVolume.Value.AsPercent();
		SoundEffectsSliderValue.text = Settings.Instance.SoundEffectsVolume.Value.AsPercent();
		MusicSliderValue.text = Settings.Instance.MusicVolume.Value.AsPercent();

		MasterSlider.onValueChanged.AddListener((v) =>
		{
			Settings.Instance.MasterVolume.Value = v;
			MasterSliderValue.text = v.AsPercent();
		});
		SoundEffectsSlider.onValueChanged.AddListener((v) =>
		{
			Settings.Instance.SoundEffectsVolume.Value = v;
			SoundEffectsSliderValue.text = v.AsPercent();
		});
		MusicSlider.onValueChanged.AddListener((v) =>
		{
			Settings.Instance.MusicVolume.Value = v;
			MusicSliderValue.text = v.AsPercent();
		});
	}
}
