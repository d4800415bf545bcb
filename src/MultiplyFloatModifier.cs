/// <summary>
/// Multiplies the stat by Value, e.g. 1.5 turns 10 into 15.
/// </summary>
public class MultiplyFloatModifier : IStatModifier<float>
{
    public float Value = 1f;

    public float ModifyStat(float stat)
    {
        return stat * Value;
    }
}
