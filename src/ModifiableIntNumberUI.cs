/*
 * Shows a ModifiableInt as a number that counts toward its current amount. The target is set on
 * enable and again on every change.
 */
using TMPro;
using UnityEngine;

public class ModifiableIntNumberUI : MonoBehaviour
{
	public ModifiableInt ModifiableInt;
	
	public TextMeshProUGUI Text;

	private int destinationAmount;

	private float currentAmount;

	private void OnEnable()
	{
		ModifiableInt.Modified += OnModifiableIntModified;
		OnModifiableIntModified(ModifiableInt, 0);
	}

	private void Update()
	{
		currentAmount = Mathf.Lerp(currentAmount, destinationAmount, Time.deltaTime * 5f);
		// Snaps once within 1, because the lerp never fully reaches its target and flooring would
		// otherwise stop one short.
		if (Mathf.Abs(currentAmount - destinationAmount) < 1f)
		{
			currentAmount = destinationAmount;
		}
		string text = Mathf.FloorToInt(currentAmount).ToString();
		if (Text.text != text)
		{
			Text.text = text;
		}
	}

	private void OnModifiableIntModified(ModifiableInt modifiableInt, int delta)
	{
		this.destinationAmount = modifiableInt.Amount;
	}

}
