/*
 * Fills one leaderboard row with the rank, display name and score. A highlight background is shown
 * only for the local user's entry.
 */
using TMPro;
using UnityEngine;

public class LeaderboardEntryUI : MonoBehaviour
{
	public TextMeshProUGUI GlobalRankText;
	public TextMeshProUGUI DisplayNameText;
	public TextMeshProUGUI ScoreText;
	public Transform LocalUserBackground;

	public void Initialize(LeaderboardEntry entry)
	{
		this.GlobalRankText.text = entry.GlobalRank.ToString();
		this.DisplayNameText.text = entry.DisplayName;
		this.ScoreText.text = entry.Score.ToString();
		this.LocalUserBackground.gameObject.SetActive(entry.LocalUser);
	}
}
