/*
 * Holds per-icon state and animation for the level progress map; LevelProgressUI calls UpdateUI
 * with a t that rises to 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelProgressIconUI : MonoBehaviour
{
	public int SectionIndex;
	public int LevelIndex;
	public Image Image;
	public AnimationCurve TransitionCurve;
	public Vector3 Home;
	public LevelProgressIconType Type;

	public float SelectedScale = 2;

	public LevelProgressIconUI Initialize(int sectionIndex, int levelIndex, Vector3 home, LevelProgressIconType type)
	{
		SectionIndex = sectionIndex;
		LevelIndex = levelIndex;
		Home = home;
		Type = type;
		return this;
	}

	public void UpdateUI(bool current, bool cleared, float t)
	{
		if (current)
		{
			// Moved last so the enlarged current icon draws over its neighbours.
			transform.SetAsLastSibling();
			Image.color = Color.Lerp(ColorUtils.DarkCyan, ColorUtils.White, t);
			float scalet = TransitionCurve.Evaluate(t);
			transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * SelectedScale, scalet);
		}
		else if (cleared)
		{
			// Blends from the present color and scale, so repeated calls with rising t converge
			// and t = 1 lands exactly on the target.
			Image.color = Color.Lerp(Image.color, ColorUtils.Pink, t);
			transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one, t);
		}
		else
		{
			// Multiplying by 0.5 also halves alpha.
			Image.color = Color.Lerp(Image.color, ColorUtils.DarkCyan * 0.5f, t);
			transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one, t);
		}
	}
}
