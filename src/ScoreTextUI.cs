/*
 * Shows the run's score as text. It starts at "0" on enable and is rewritten with the amount on
 * every change.
 */
using TMPro;
using UnityEngine;

public class ScoreTextUI : MonoBehaviour
{
	private TextMeshProUGUI text;

	private void OnEnable()
	{
		this.text = this.GetComponent<TextMeshProUGUI>();
		this.text.text = "0";
		Singleton<RunManager>.Instance.Score.Modified += this.OnScoreModified;
	}

	private void OnScoreModified(ModifiableInt score, int delta)
	{
		this.text.text = score.Amount.ToString();
	}

}
