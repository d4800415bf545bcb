/// <summary>
/// Base for blessings that register themselves on one StackStat: the first apply adds the modifier,
/// later applies recompute, and Remove uses the stat cached by the last Apply.
/// </summary>
public abstract class StackStatBlessing<T> : Blessing, IStatModifier<T>
{
	protected StackStat<T> stat;

	protected abstract StackStat<T> GetStackStat(Player player);

	public override void Apply(Player player, bool first)
	{
		base.Apply(player, first);
		stat = GetStackStat(player);
		if (first)
		{
			stat.AddModifier(this);
		}
		else
		{
			stat.UpdateValue();
		}
	}

	public override void Remove(Player player)
	{
		base.Remove(player);
		stat.RemoveModifier(this);
	}

	public abstract T ModifyStat(T stat);
}
