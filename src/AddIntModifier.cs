/// <summary>
/// Adds Value to an int stat; a negative Value lowers it.
/// </summary>
public class AddIntModifier : IStatModifier<int>
{
    public int Value;

    public int ModifyStat(int stat)
    {
        return stat + Value;
    }
}
