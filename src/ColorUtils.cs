/*
 * Holds shared palette colors plus helpers for cycling through debug colors and replacing a
 * color's alpha.
 */
using UnityEngine;

public static class ColorUtils
{
    public static readonly Color Pink = new Color( .8901961f, 0f, .56078434f );
    public static readonly Color DarkPink = new Color( .6f, 0, .5254902f );
    public static readonly Color Cyan = new Color( 0f, .9490196f, .8784314f );
    public static readonly Color DarkCyan = new Color( .3137255f, .47058824f, .6666667f );
    
    public static readonly Color White = Color.white;
    public static readonly Color Black = Color.black;

    public static readonly Color Green = new Color(0.007843138f, 0.9490196f, 0.27450982f);
    
    public static readonly Color[] DebugColors = new[]{Color.red, Color.green, Color.blue, Color.cyan,Color.magenta,Color.yellow};

    public static Color DebugColor( int i )
    {
        // Wraps the index over the six entries, so 7 gives 7 % 6 = 1, which is green.
        return DebugColors[i % DebugColors.Length];
    }
    
    public static Color Alpha(Color color, float a)
    {
        // Color is a struct, so only the local copy changes and the caller's value is untouched.
        color.a = a; 
        return color;
    }
}
