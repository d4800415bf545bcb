/*
 * Keeps a TextMeshPro or TextMeshProUGUI text on the same object showing the localized string for
 * Key. The text refreshes on enable and whenever the language setting or the input control scheme
 * changes.
 */
using TMPro;
using UnityEngine;

public class LocalizedLabel : MonoBehaviour
{
	public string Key;
	TextMeshProUGUI textUGUI;
	TextMeshPro text;

	public void Initialize(string key)
	{
		Key = key;
		UpdateUI();
	}

	void OnEnable()
	{
		Settings.Instance.Language.Modified += OnLanguageModified;
		InputManager.Instance.ControlSchemeChanged += OnControlSchemeChanged;
		UpdateUI();
	}

	void OnDestroy()
	{
		// Unsubscribing twice does no harm, because removing a handler that is not attached leaves
		// the event unchanged.
		OnDisable();
	}

	void OnDisable()
	{
		if (Settings.Instance != null)
			Settings.Instance.Language.Modified -= OnLanguageModified;
		if (InputManager.Instance != null)
			InputManager.Instance.ControlSchemeChanged -= OnControlSchemeChanged;
	}

	void OnControlSchemeChanged(string controlScheme)
	{
		UpdateUI();
	}

	void OnLanguageModified(Language language)
	{
		UpdateUI();
	}

	public void UpdateUI()
	{
		if (textUGUI == null)
			textUGUI = GetComponent<TextMeshProUGUI>();
		if (text == null)
			text = GetComponent<TextMeshPro>();

		if (textUGUI != null)
			textUGUI.text = LocalizationManager.Instance.Get(Key);
		if (text != null)
			text.text = LocalizationManager.Instance.Get(Key);
	}
}
