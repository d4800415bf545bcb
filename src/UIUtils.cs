using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Explicit navigation links between selectables, and forced layout refresh.
/// </summary>
public static class UIUtils
{
    /// <summary>
    /// Rebuilds the layout under t now, so sizes read in the same frame are current.
    /// </summary>
    public static void UpdateCanvases(Transform t)
    {
        Canvas.ForceUpdateCanvases();
        LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)t);
    }

    /// <summary>
    /// Links the items left to right; with wrap the ends link to each other. Up and down links are
    /// cleared unless clearVertical is false.
    /// </summary>
    public static void HorizontalNavigation(Selectable[] items, bool wrap = false, bool clearVertical = true)
    {
        for (int i = 0; i < items.Length; i++)
        {
            Navigation navigation = items[i].navigation;
            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnLeft = i > 0 ? items[i - 1] : wrap ? items[items.Length - 1] : null;
            navigation.selectOnRight = i < items.Length - 1 ? items[i + 1] : wrap ? items[0] : null;
            if (clearVertical)
            {
                navigation.selectOnUp = null;
                navigation.selectOnDown = null;
            }
            items[i].navigation = navigation;
        }
    }

    /// <summary>
    /// Links the items top to bottom; with wrap the ends link to each other. Left and right links
    /// are kept.
    /// </summary>
    public static void VerticalNavigation(Selectable[] items, bool wrap)
    {
        for (int i = 0; i < items.Length; i++)
        {
            Navigation navigation = items[i].navigation;
            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnUp = i > 0 ? items[i - 1] : wrap ? items[items.Length - 1] : null;
            navigation.selectOnDown = i < items.Length - 1 ? items[i + 1] : wrap ? items[0] : null;
            items[i].navigation = navigation;
        }
    }

    /// <summary>
    /// down's up link always becomes up, even when up is null (the first row of a list).
    /// </summary>
    public static void ConnectButtons(Selectable up, Selectable down)
    {
        if (up != null)
        {
            Navigation upNavigation = up.navigation;
            upNavigation.mode = Navigation.Mode.Explicit;
            upNavigation.selectOnDown = down;
            up.navigation = upNavigation;
        }

        Navigation downNavigation = down.navigation;
        downNavigation.mode = Navigation.Mode.Explicit;
        downNavigation.selectOnUp = up;
        down.navigation = downNavigation;
    }

    public static void ConnectButtonsLR(Selectable left, Selectable right)
    {
        Navigation leftNavigation = left.navigation;
        leftNavigation.mode = Navigation.Mode.Explicit;
        leftNavigation.selectOnRight = right;
        left.navigation = leftNavigation;

        Navigation rightNavigation = right.navigation;
        rightNavigation.mode = Navigation.Mode.Explicit;
        rightNavigation.selectOnLeft = left;
        right.navigation = rightNavigation;
    }
}
