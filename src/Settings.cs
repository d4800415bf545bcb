/*
 * Holds every user setting as a Modifiable. It loads them from the platform's Settings file on
 * enable and rewrites the whole file when a setting with a save handler changes. Quality toggles
 * are also wired to URP renderer features and to the main light's shadows. Order in OnEnable
 * matters: loading comes before notifications and handlers, and scene references are shielded from
 * the JSON overwrite.
 */
using System;
using UnityEngine;

[Serializable]
public class Settings : Singleton<Settings> {
	public Modifiable<bool> DebugMode;
	public Modifiable<bool> ShowFPS;
	public Modifiable<bool> ShowFPSGraphs;
	public Modifiable<int> Difficulty;
	public Modifiable<float> SoundEffectsVolume;
	public Modifiable<float> MusicVolume;
	public Modifiable<float> MasterVolume;
	public Modifiable<float> ScreenShake;
	public Modifiable<WindowMode> WindowMode;
	public Modifiable<Resolution> Resolution;
	public Modifiable<Language> Language;
	public Modifiable<ControllerMode> ControllerMode;
	public Modifiable<string> InputBindings;
	public Modifiable<string> LastMode;
	public Modifiable<bool> AutomaticallySubmitScore;
	public Modifiable<bool> QualitySSAO;
	public Modifiable<bool> QualityRimLight;
	public Modifiable<bool> QualityShadows;
	public Modifiable<bool> QualityColorGrade;
	public Modifiable<bool> QualitySquash;
	public Modifiable<bool> QualityTrails;
	public Modifiable<bool> QualityProjectileSquash;
	public Modifiable<bool> QualityFlash;
	public Modifiable<bool> QualityDamageNumbers;
	public Modifiable<bool> ShowIntro;
	public Modifiable<bool> LeaderboardFriends;
	public Modifiable<bool> LeaderboardTop;

	[Header("Quality")]
	public UnityEngine.Rendering.Universal.ScriptableRendererFeature SSAOSRF;
	public UnityEngine.Rendering.Universal.ScriptableRendererFeature RimLightSRF;
	public UnityEngine.Rendering.Universal.ScriptableRendererFeature ColorGradeSRF;
	public Light MainLight;

	void OnEnable() {
		// The system language is set first so it stays in place when the stored JSON has no
		// Language value.
		Language.Value = Singleton<PlatformManager>.Instance.Platform.GetSystemLanguage();
		Debug.Log($"System Language: {Language.Value}");

		string json = Platform.Instance.ReadFile("Settings");
		// These scene references are copied out and restored after FromJsonOverwrite, so the
		// stored JSON cannot replace them.
		UnityEngine.Rendering.Universal.ScriptableRendererFeature ssaoRenderer = SSAOSRF;
		UnityEngine.Rendering.Universal.ScriptableRendererFeature rimLightRenderer = RimLightSRF;
		UnityEngine.Rendering.Universal.ScriptableRendererFeature colorGradeRenderer = ColorGradeSRF;
		Light mainLight = MainLight;
		JsonUtility.FromJsonOverwrite(json, this);
		// Debug mode is forced off on every load, whatever was saved.
		DebugMode.Value = false;
		SSAOSRF = ssaoRenderer;
		RimLightSRF = rimLightRenderer;
		ColorGradeSRF = colorGradeRenderer;
		MainLight = mainLight;

		// These calls run before any SettingModified handler is attached below, so whatever they
		// notify cannot reach the save path.
		DebugMode.OnModified(); // circumvent bug
		Difficulty.OnModified(); // circumvent bug
		SoundEffectsVolume.OnModified(); // circumvent bug
		MusicVolume.OnModified(); // circumvent bug
		MasterVolume.OnModified(); // circumvent bug
		ScreenShake.OnModified(); // circumvent bug
		WindowMode.OnModified(); // circumvent bug
		Resolution.OnModified(); // circumvent bug
		Language.OnModified(); // circumvent bug
		ControllerMode.OnModified(); // circumvent bug
		InputBindings.OnModified(); // circumvent bug
		AutomaticallySubmitScore.OnModified(); // circumvent bug
		ShowIntro.OnModified(); // circumvent bug
		LeaderboardFriends.OnModified(); // circumvent bug
		LeaderboardTop.OnModified(); // circumvent bug


		// Each handler passes a name, but SettingModified serializes the whole object, so one
		// change rewrites every setting.
		DebugMode.Modified += (bool v) => SettingModified("DebugMode", v);
		Difficulty.Modified += (int v) => SettingModified("Difficulty", v);
		SoundEffectsVolume.Modified += (float v) => SettingModified("SoundEffectsVolume", v);
		MusicVolume.Modified += (float v) => SettingModified("MusicVolume", v);
		MasterVolume.Modified += (float v) => SettingModified("MasterVolume", v);
		ScreenShake.Modified += (float v) => SettingModified("ScreenShake", v);
		WindowMode.Modified += (WindowMode v) => SettingModified("WindowMode", v);
		Resolution.Modified += (Resolution v) => SettingModified("Resolution", v);
		Language.Modified += (Language v) => SettingModified("Language", v);
		ControllerMode.Modified += (ControllerMode v) => SettingModified("ControllerMode", v);
		InputBindings.Modified += (string v) => SettingModified("InputBindings", v);
		AutomaticallySubmitScore.Modified += (bool v) => SettingModified("AutomaticallySubmitScore", v);
		ShowIntro.Modified += (bool v) => SettingModified("ShowIntro", v);
		LeaderboardFriends.Modified += (bool v) => SettingModified("LeaderboardFriends", v);
		LeaderboardTop.Modified += (bool v) => SettingModified("LeaderboardTop", v);
		QualitySSAO.Modified += (bool v) => SSAOSRF.SetActive(v);
		QualityRimLight.Modified += (bool v) => RimLightSRF.SetActive(v);
		// Shadows are soft when enabled and off otherwise.
		QualityShadows.Modified += (bool v) => MainLight.shadows = v ? LightShadows.Soft : LightShadows.None;
		QualityColorGrade.Modified += (bool v) => ColorGradeSRF.SetActive(v);
		foreach (Modifiable<bool> modifiable in new Modifiable<bool>[] {
			QualitySSAO,
			QualityRimLight,
			QualityShadows,
			QualityColorGrade,
			QualitySquash,
			QualityTrails,
			QualityProjectileSquash,
			QualityFlash,
			QualityDamageNumbers
		}) {
			modifiable.Modified += (bool v) => SettingModified("qualityBool", v);
			// Runs after this loop's save handler and the renderer and shadow handlers above are
			// attached, so the loaded quality values reach them too.
			modifiable.OnModified(); // circumvent bug
		}
	}

	void SettingModified<T>(string settingName, T value) {
		// Writes the full JSON of this object under the Settings name that OnEnable reads back.
		// Toggling ShowFPS alone does not save, because it has no handler, but its value is
		// written with any other change.
		string json = JsonUtility.ToJson(this);
		Platform.Instance.WriteFile("Settings", json);
	}
}
