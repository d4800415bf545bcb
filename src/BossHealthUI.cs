/*
 * Shows a boss health bar. Begin attaches a Health and a name, and End detaches it. Each
 * LateUpdate fades the canvas group in while that target is alive and eases the slider toward its
 * fraction of health left.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BossHealthUI : Singleton<BossHealthUI>
{
	public TextMeshProUGUI NameText;

	private Slider slider;
	private CanvasGroup canvasGroup;

	private Health health;

	private void OnEnable()
	{
		this.slider = this.GetComponent<Slider>();
		this.canvasGroup = this.GetComponent<CanvasGroup>();
	}

	private void LateUpdate()
	{
		// A dead or cleared target fades the bar out, and the slider keeps its last value.
		bool hasLivingTarget = this.health != null && this.health.IsAlive;
		this.canvasGroup.alpha = Mathf.Lerp(this.canvasGroup.alpha, hasLivingTarget ? 1f : 0f, Time.deltaTime * 10f);
		if (hasLivingTarget)
		{
			this.slider.value = Mathf.Lerp(this.slider.value, this.health.Amount / this.health.Max, Time.deltaTime * 15f);
		}
	}

	public void Begin(Health health, string name)
	{
		this.NameText.text = name;
		this.health = health;
	}

	public void End()
	{
		this.health = null;
	}

}
