/*
 * Progress map shown between levels. Start lays out one row of encounter icons per run section
 * along a back-and-forth path with dotted connectors. Show animates every icon toward its current,
 * cleared or pending look for three seconds or until Submit is pressed, then hides the screen.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class LevelProgressUI : UIContext
{
	public LevelProgressIconUI LevelIconPrefab;
	public LevelProgressIconUI LevelConnectorPrefab;
	public TextMeshProUGUI ContinueLabel;
	public Transform IconRoot;

	List<LevelProgressIconUI> levelIcons = new List<LevelProgressIconUI>();

	public IEnumerator Show(int sectionIndex, int levelIndex)
	{
		Show();

		ContinueLabel.color = ColorUtils.Pink;

		yield return CoroutineUtils.DurationUpdate(3, (t) =>
		{
			if (InputManager.Instance.Actions.UI.Submit.WasPressedThisFrame())
			{
				ContinueLabel.color = ColorUtils.White;
				return true;
			}

			foreach (LevelProgressIconUI levelIcon in levelIcons)
			{
				bool current = levelIcon.SectionIndex == sectionIndex && levelIcon.LevelIndex == levelIndex;
				bool cleared =
					(levelIcon.SectionIndex < sectionIndex) ||
					(levelIcon.SectionIndex == sectionIndex && levelIcon.LevelIndex < levelIndex);

				// t / 3 scales the three-second timer to 0..1.
				levelIcon.UpdateUI(current, cleared, t / 3);
			}

			return false;
		}, true);

		// This final pass at t = 1 sets every icon's end state even when Submit cut the animation
		// short.
		foreach (LevelProgressIconUI levelIcon in levelIcons)
		{
			bool current = levelIcon.SectionIndex == sectionIndex && levelIcon.LevelIndex == levelIndex;
			bool cleared =
				(levelIcon.SectionIndex < sectionIndex) ||
				(levelIcon.SectionIndex == sectionIndex && levelIcon.LevelIndex < levelIndex);

			levelIcon.UpdateUI(current, cleared, 1);
		}

		yield return new WaitForSecondsRealtime(0.1f);

		ContinueLabel.color = ColorUtils.DarkCyan;

		Hide();

		yield return new WaitForSecondsRealtime(1);
	}

	void Update()
	{
		UpdateFade(5);
	}

	LevelProgressIconUI CreateIcon(int sectionIndex, int levelIndex, Vector3 home, LevelProgressIconType type)
	{
		LevelProgressIconUI icon = Instantiate(type == LevelProgressIconType.Connection ? LevelConnectorPrefab : LevelIconPrefab, home, Quaternion.identity, IconRoot);
		icon.Initialize(sectionIndex, levelIndex, home, type);
		levelIcons.Add(icon);
		return icon;
	}

	void Start()
	{
		Vector3 pos = transform.position;
		// Centers the first row. With 4 levels, x starts 110 left and the icons land at -66, -22,
		// 22 and 66 relative to this object.
		pos.x -= 22 * (RunManager.Instance.Sections[0].Length + 1);
		pos.y += 44;
		Vector3 dir = Vector3.right;

		for (int i = 0; i < RunManager.Instance.Sections.Length; ++i)
		{
			Section section = RunManager.Instance.Sections[i];
			for (int j = 0; j < section.Length; ++j)
			{
				pos += dir * 44;
				CreateIcon(i, j, pos, LevelProgressIconType.Encounter);

				if (j < section.Length - 1)
				{
					for (int k = 0; k < 3; ++k)
					{
						// Connectors between levels j and j+1 carry index j+1, so they change
						// together with the level they lead into.
						CreateIcon(i, j + 1, pos + dir * (14 + k * 8), LevelProgressIconType.Connection);
					}
				}
			}

			if (section != RunManager.Instance.Sections.Last())
			{
				for (int j = 0; j < 5; ++j)
				{
					// Five dots run down from the row's last icon, tagged with that level.
					CreateIcon(i, section.Length - 1, pos + Vector3.down * (16 + j * 8), LevelProgressIconType.Connection);
				}
			}

			// Steps past the last icon and flips direction, so the next row's first icon sits
			// directly under the previous row's last icon, 64 units lower.
			pos += dir * 44;
			pos.y -= 64;
			dir.x = -dir.x;
		}

		foreach (LevelProgressIconUI levelIcon in levelIcons)
		{
			levelIcon.Image.color = Color.clear;
			levelIcon.transform.localScale = Vector3.zero;
		}

		LevelIconPrefab.gameObject.SetActive(false);
		LevelConnectorPrefab.gameObject.SetActive(false);

		IconRoot.localScale = Vector3.one * 2;
	}
}
