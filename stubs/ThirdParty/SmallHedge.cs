// Stand-in for the SmallHedge SoundManager package: the game only imports its namespace, so the
// namespace exists and holds nothing the game uses.
namespace SmallHedge.SoundManager
{
    static class NamespaceAnchor { }
}
