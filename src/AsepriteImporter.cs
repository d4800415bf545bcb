/*
 * Serializable classes mirror a sprite-sheet JSON export: its frames with pixel rectangles and
 * durations, and its named, tagged frame ranges. The component parses its assigned text asset into
 * them at Start and keeps the result in Imported for other components to read.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

[Serializable]
public class AsepriteFrameBounds
{
    public int x;
    public int y;
    public int w;
    public int h;
}

[Serializable]
public class AsepriteFrame
{
    public AsepriteFrameBounds frame;
    public int duration;
}
[Serializable]
public class AsepriteFrameTag
{
    public string name;
    public int from;
    public int to;
}
[Serializable]
public class AsepriteMeta
{
    public AsepriteFrameTag[] frameTags;
}
[Serializable]
public class AsepriteJson
{
    public AsepriteFrame[] frames;
    public AsepriteMeta meta;
}

public class AsepriteImporter : MonoBehaviour
{
    public TextAsset Json;
    public int Seed;
    private void Start()
    {
        Import();
    }
    public AsepriteJson Imported;
    public void Import()
    {
        Imported = JsonUtility.FromJson<AsepriteJson>(Json.text);
    }
}
