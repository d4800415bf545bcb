/*
 * Intro sequence. When the video reaches its end it fades out over half a second, and the second
 * logo object shows for four seconds. The camera is then switched off, the two blit effects are
 * restored and the Game scene is loaded.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class LogosUI : MonoBehaviour
{
	public VideoPlayer VideoPlayer;
	public Blit RimBlit;
	public Blit ColorGradeBlit;
	public GameObject CuddleLogo;
	public Camera Camera;

	void Start()
	{
		RimBlit.SetActive(false);
		ColorGradeBlit.SetActive(false);

		VideoPlayer.loopPointReached += OnCALDEZOVideoDone;
	}

	void OnCALDEZOVideoDone(VideoPlayer source)
	{
		StartCoroutine(FadeVideo());
	}

	IEnumerator FadeVideo()
	{
		yield return CoroutineUtils.DurationUpdate(0.5f, (t) =>
		{
			VideoPlayer.targetCameraAlpha = 1 - (t / 0.5f);
			return false;
		});

		// Pins alpha to 0 in case the last timed step stopped short of it.
		VideoPlayer.targetCameraAlpha = 0;

		CuddleLogo.SetActive(true);

		yield return new WaitForSeconds(4);

		Camera.enabled = false;

		RimBlit.SetActive(true);
		ColorGradeBlit.SetActive(true);

		SceneManager.LoadScene("Game");
	}
}
