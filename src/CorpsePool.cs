/// <summary>
/// Gives Corpse objects a concrete pool type that adds nothing to ObjectPool.
/// </summary>
public class CorpsePool : ObjectPool<Corpse>
{
}
