/// <summary>
/// Only YesCanInteract and YesCanAppearInShop count as yes; IsNo is true for every other result.
/// </summary>
public static class OnCanInteractResultExtensions
{
    public static bool IsYes(this OnCanInteractResult result)
    {
        return result == OnCanInteractResult.YesCanInteract || result == OnCanInteractResult.YesCanAppearInShop;
    }

    public static bool IsNo(this OnCanInteractResult result)
    {
        return !result.IsYes();
    }
}
