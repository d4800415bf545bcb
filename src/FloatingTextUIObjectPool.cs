/// <summary>
/// Gives FloatingTextUI objects a concrete pool type with no added behaviour.
/// </summary>
public class FloatingTextUIObjectPool : ObjectPool<FloatingTextUI>
{
}
