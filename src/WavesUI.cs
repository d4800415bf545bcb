/*
 * Shows wave progress with a "current/total" counter and a slider for time elapsed in the current
 * wave. It also draws a row of icons marking past, present and future waves. The wave start and
 * end events set the current wave and rebuild the icons. Update slides the icons into place and
 * pulses the current one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WavesUI : MonoBehaviour
{
	public TextMeshProUGUI WavesText;
	public Slider ProgressBar;
	public Image IconPrefab;
	public Transform IconRoot;

	public Sprite IconPast;

	public Sprite IconPresent;

	public Sprite IconFuture;

	public float IconWidth = 10f;

	private WaveData currentWave;

	/// <summary>
	/// Starts at −1 so the first layout always counts as a change in the number of waves.
	/// </summary>
	private int cacheCount = -1;

	private float waveStart;

	private ChildCountInstantiator<Image> icons;

	private void Start()
	{
		this.WavesText.text = "";
		Singleton<GlobalEvents>.Instance.WaveStarted += this.OnWaveStarted;
		Singleton<GlobalEvents>.Instance.WaveEnded += this.OnWaveEnded;
		this.icons = new ChildCountInstantiator<Image>(this.IconPrefab, this.IconRoot);
	}

	private void Update()
	{
		if (this.currentWave == null && this.WavesText.text != "")
		{
			this.WavesText.text = "";
			return;
		}
		if (this.currentWave != null)
		{
			// This is the fraction of the wave's Duration that has passed. For example, 15 seconds
			// into a 60-second wave gives 0.25.
			float progress = (Time.time - this.waveStart) / this.currentWave.Duration;
			this.ProgressBar.value = progress;
			for (int i = 0; i < this.icons.Items.Count; i++)
			{
				Image image = this.icons.Items[i];
				// Items run in reverse. With 5 waves, item 0 is wave 4 and sits rightmost, and
				// wave 0 sits four icon widths to the left.
				int waveIndex = this.icons.Items.Count - 1 - i;
				image.transform.localPosition = Vector3.Lerp(image.transform.localPosition, Vector3.left * i * this.IconWidth, Time.deltaTime * 10f);
				// The current wave's icon pulses between scale 1 and 1.5, and the others ease back
				// to 1.
				image.transform.localScale = Vector3.Lerp(image.transform.localScale, (waveIndex != this.currentWave.Index) ? Vector3.one : (Vector3.one * (Mathf.Sin(Time.time * 10f) * 0.25f + 1.25f)), Time.deltaTime * 15f);
			}
		}
	}

	private void UpdateChildCount(int count, int index)
	{
		this.icons.UpdateChildCount(count);
		for (int i = 0; i < this.icons.Items.Count; i++)
		{
			int waveIndex = this.icons.Items.Count - 1 - i;
			Image image = this.icons.Items[i];
			image.gameObject.SetActive(true);
			if (index == waveIndex)
			{
				image.sprite = this.IconPresent;
				if (this.cacheCount != count)
				{
					// Only when the wave count changes does the current icon start 16 units up, so
					// Update then slides it down into the row.
					image.transform.localPosition = Vector3.left * i * this.IconWidth + Vector3.up * 16f;
				}
				image.transform.localScale = Vector3.one * 2f;
			}
			else if (index > waveIndex)
			{
				image.sprite = this.IconPast;
			}
			else
			{
				image.sprite = this.IconFuture;
			}
			// The three sprites may differ in size, so each icon takes its sprite's native size.
			image.SetNativeSize();
			image.transform.SetAsFirstSibling();
		}
		this.cacheCount = count;
	}

	private void OnWaveStarted(WaveData waveData, List<WaveData> waves)
	{
		// Index is zero-based, so the first wave shows as 1.
		this.WavesText.text = string.Format("{0}/{1}", waveData.Index + 1, waves.Count);
		this.waveStart = Time.time;
		this.currentWave = waveData;
		this.UpdateChildCount(waves.Count, waveData.Index);
	}

	private void OnWaveEnded(WaveData waveData, List<WaveData> waves)
	{
		this.WavesText.text = string.Format("{0}/{1}", waveData.Index + 1, waves.Count);
		this.currentWave = null;
		// After the final wave, all icons are removed; otherwise the next wave is marked as
		// present.
		if (waveData == waves.Last<WaveData>())
		{
			this.UpdateChildCount(0, -1);
			return;
		}
		this.UpdateChildCount(waves.Count, waveData.Index + 1);
	}
}
