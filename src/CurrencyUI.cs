/*
 * Shows one currency as an animated icon and an "amount/max" label. The max is drawn at half size.
 * The shown amount counts toward the real amount, and each change briefly flashes the text white
 * and enlarges it and the icon.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CurrencyUI : MonoBehaviour
{
	public Currency Currency;
	public TextMeshProUGUI Text;
	public Image Icon;
	public Sprite[] Frames;
	public float Framerate = 6f;

	private int destinationAmount;

	private float currentAmount;

	private float lastModified;

	private Color baseColor;

	private float baseTextSize;

	private float age;

	private void OnEnable()
	{
		this.Currency.Modifiable.Modified += this.OnCurrencyModified;
		// Called once by hand so the label starts at the current amount instead of waiting for the
		// first change.
		this.OnCurrencyModified(this.Currency.Modifiable, 0);
		this.baseColor = this.Text.color;
		this.baseTextSize = this.Text.fontSize;
	}

	private void Update()
	{
		// age counts frames. At Framerate 6, the icon advances six sprites per second and loops
		// through Frames.
		this.age += Time.deltaTime * this.Framerate;
		this.Icon.sprite = this.Frames[Mathf.FloorToInt(this.age) % this.Frames.Length];
		// The value is 0 right at a change and 1 once it has fully faded. At 0 the text is white
		// at 1.25× size and the icon is at scale 2. These ease back to the base colour, base size
		// and 1.5 as the value reaches 1.
		float sinceModified = Mathf.Clamp01(TimeUtils.Since(this.lastModified));
		this.Text.color = Color.Lerp(Color.white, this.baseColor, sinceModified);
		this.Text.fontSize = Mathf.Lerp(this.baseTextSize * 1.25f, this.baseTextSize, sinceModified);
		this.Icon.transform.localScale = Vector3.one * Mathf.Lerp(2f, 1.5f, sinceModified);
		this.currentAmount = Mathf.Lerp(this.currentAmount, this.destinationAmount, Time.deltaTime * 5f);
		// The lerp only approaches its target, so values within 1 snap to it. Going from 10 to 11,
		// a value of 10.2 would floor to 10, but here it becomes 11.
		if (Mathf.Abs(this.currentAmount - this.destinationAmount) < 1f)
		{
			this.currentAmount = this.destinationAmount;
		}
		string amountText = Mathf.FloorToInt(this.currentAmount).ToString();
		string maxText = this.Currency.MaxValue.ToString();
		string label = amountText + "<size=50%>/" + maxText + "</size>";
		// The text is assigned only when the string differs, so an unchanged label is not rebuilt
		// every frame.
		if (this.Text.text != label)
		{
			this.Text.text = label;
		}
	}

	private void OnCurrencyModified(ModifiableInt currency, int delta)
	{
		this.destinationAmount = currency.Amount;
		this.lastModified = Time.time;
	}

}
