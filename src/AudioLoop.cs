/*
 * Serializable record of a loop's start, end, length and channel count.
 */
using System;
using UnityEngine;

[Serializable]
public class AudioLoop
{
    public int Start;
    public int End;
    public int Length;
    public int Channels;
}
