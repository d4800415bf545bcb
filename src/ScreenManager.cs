/*
 * Applies the window mode and resolution settings to the screen, once on enable with the current
 * values and again whenever either setting changes.
 */
using UnityEngine;

public class ScreenManager : MonoBehaviour {
	void OnEnable() {
		Settings.Instance.WindowMode.Modified += OnWindowModeModified;
		Settings.Instance.Resolution.Modified += OnResolutionModified;
		OnWindowModeModified(Settings.Instance.WindowMode.Value);
		OnResolutionModified(Settings.Instance.Resolution.Value);
	}

	void OnWindowModeModified(WindowMode windowMode) {
		Debug.Log($"OnWindowModeModified {windowMode}");
		switch (windowMode) {
			case WindowMode.FullScreen:
				Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
				break;
			case WindowMode.Windowed:
				Screen.fullScreenMode = FullScreenMode.Windowed;
				break;
		}
	}

	void OnResolutionModified(Resolution value) {
		Debug.Log($"OnResolutionModified {value}");
		foreach (var res in Screen.resolutions) {
			// A resolution is applied only if it equals one the screen reports. With no match, the
			// resolution is left unchanged.
			if (res.Equals(value)) {
				Screen.SetResolution(res.width, res.height, Settings.Instance.WindowMode.Value == WindowMode.FullScreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
				return;
			}
		}
	}
}
