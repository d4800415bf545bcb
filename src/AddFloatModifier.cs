/// <summary>
/// Adds Value to a float stat; a negative Value lowers it.
/// </summary>
public class AddFloatModifier : IStatModifier<float>
{
    public float Value;

    public float ModifyStat(float stat)
    {
        return stat + Value;
    }
}
