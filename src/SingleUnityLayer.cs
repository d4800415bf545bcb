using System;

/// <summary>
/// One physics layer picked in the inspector; nothing reads it yet.
/// </summary>
[Serializable]
public class SingleUnityLayer
{
}
