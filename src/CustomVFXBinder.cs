/*
 * Packs the position, velocity, color, direction and radius of each target into a float texture
 * that a VisualEffect reads, along with the target count. UpdateTexture rebuilds the texture on
 * enable and before each binding update. UpdateBinding then gives the texture and count to the
 * effect. Null or disabled targets are dropped from the list for good.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VFX;
using UnityEngine.VFX.Utility;

[AddComponentMenu("VFX/Property Binders/Custom VFX Binder")]
[VFXBinder("Point Cache/Custom VFX Binder")]
class CustomVFXBinder : VFXBinderBase
{
    [VFXPropertyBinding("UnityEngine.Texture2D")]
    public ExposedProperty PositionMapProperty = "AttributeMap";
    
    [VFXPropertyBinding("System.Int32")]
    public ExposedProperty PositionCountProperty = "ItemCount";

    /// <summary>
    /// Pruned in place by UpdateTexture, so a target that was dropped must be added again to be
    /// drawn.
    /// </summary>
    public List<ICustomVFXBindable> Targets = new List<ICustomVFXBindable>();

    Texture2D map;
    int count;

    Color[] pixels;

    protected override void OnEnable()
    {
        base.OnEnable();
        UpdateTexture();
    }

    public override bool IsValid(VisualEffect component)
    {
        return Targets != null && component.HasTexture(PositionMapProperty) && component.HasInt(PositionCountProperty);
    }

    
    public override void UpdateBinding(VisualEffect component)
    {
        UpdateTexture();
        // Null until an update has found at least one enabled target; until then the effect's
        // properties are left as they were.
        if (map == null)
        {
            return;
        }
        component.SetTexture(PositionMapProperty, map);
        component.SetInt(PositionCountProperty, count);
    }

    void UpdateTexture()
    {
        if (Targets == null || Targets.Count == 0)
        {
            count = 0;
            return;
        }

        Targets.RemoveAll((target) => target == null || !target.Enabled);
        count = Targets.Count;
        if (count == 0)
        {
            return;
        }
        // One row per attribute: 0 position, 1 velocity, 2 color, 3 direction with radius in
        // alpha.
        int dataCount = 4;
        
        // The height is fixed at four rows, so only a change in target count needs a new texture.
        if (map == null || map.width != count)
        {
            map = new Texture2D(count, dataCount, TextureFormat.RGBAFloat, false);
        }


        if (pixels == null || pixels.Length != count * dataCount)
        {
            pixels = new Color[count * dataCount];
        }
        
        // SetPixels fills the texture row by row, so index i + count * row is column i of that
        // row; with 3 targets, target 1's velocity lands at index 4.
        for (int i = 0; i < Targets.Count; i++)
        {
            ICustomVFXBindable bindable = Targets[i];

            pixels[i] = new Color(bindable.Position.x, bindable.Position.y, bindable.Position.z, 0f);
            pixels[i + count] = new Color(bindable.Velocity.x, bindable.Velocity.y, bindable.Velocity.z, 0f);
            pixels[i + count * 3] = new Color(bindable.Direction.x, bindable.Direction.y, bindable.Direction.z, bindable.VFXRadius);
            pixels[i + count * 2] = bindable.VFXColor;
        }
        
        if (pixels.Length != 0)
        {
            map.name = gameObject.name + "_PositionMap";
            map.filterMode = FilterMode.Point;
            map.wrapMode = TextureWrapMode.Repeat;
            map.SetPixels(pixels, 0);
            map.Apply();
        }
    }

    public override string ToString()
    {
        return string.Format("Custom VFX Binder ({0} positions)", count);
    }
}


public interface ICustomVFXBindable
{
    public Vector3 Position { get; set; }
    public Vector3 Velocity { get; set; }
    public Vector3 Direction { get; set; }
    public Color VFXColor { get; set; }
    public float VFXRadius { get; set; }
    public bool Enabled { get; set; }
}
