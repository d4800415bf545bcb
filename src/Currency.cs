/*
 * Holds the player's currency in a ModifiableInt whose cap follows the player's max-currency stat;
 * OnEnable subscribes to that stat and syncs the cap right away.
 */
using UnityEngine;

public class Currency : MonoBehaviour
{
	public ModifiableInt Modifiable;

	private Player player;

	public int Amount => Modifiable.Amount;

	public int MaxValue => Modifiable.MaxValue;

	private void OnEnable()
	{
		player = GetComponent<Player>();
		player.Stats.MaxCurrencyStat.Modified += OnMaxChanged;
		OnMaxChanged(player.Stats.MaxCurrencyStat);
	}

	private void OnMaxChanged(StackStat<int> stat)
	{
		Modifiable.MaxValue = stat.Value;
		// Lowering the cap clamps the balance, so 150 with a new max of 100 becomes 100.
		if (Modifiable.Amount > stat.Value)
		{
			Modifiable.Set(stat.Value);
		}
	}

	public bool CanAfford(int amount)
	{
		return Modifiable.Amount >= amount;
	}

	public void Modify(int delta)
	{
		Modifiable.Modify(delta);
	}
}
