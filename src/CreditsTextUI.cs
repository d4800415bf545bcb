/*
 * On enable, swaps each #key token in the text for its localized string, uppercased, shrunk to
 * 0.75 and colored pink.
 */
using TMPro;
using System.Text.RegularExpressions;
using UnityEngine;

public class CreditsTextUI : MonoBehaviour
{
    private void OnEnable()
    {
        var text = GetComponent<TextMeshProUGUI>();
        var regex = new Regex(@"\B#(\w\w+)");
        text.text = regex.Replace(text.text, m => Singleton<LocalizationManager>.Instance.Get(m.Value.Substring(1)).ToUpper().WithSize(0.75f).WithColor(ColorUtils.Pink), 999);
    }
}
