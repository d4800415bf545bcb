using UnityEngine;

public class AddColorModifier : IStatModifier<Color>
{
    /// <summary>
    /// A field, so callers can change one channel in place, e.g. Color.a = 0.5f.
    /// </summary>
    public Color Color;

    public Color ModifyStat(Color stat)
    {
        return stat + Color;
    }
}
