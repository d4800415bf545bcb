/*
 * Converts a linear amplitude to decibels, returning -99 for non-positive input.
 */
using UnityEngine;

public static class AudioUtils
{
    
    public static float FloatToDB( float v )
    {
        if (v <= 0)
            return -99;
        return Mathf.Log10(v) * 20;
    }

}
