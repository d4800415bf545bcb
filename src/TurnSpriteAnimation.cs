/*
 * Shows one frame of a sprite sheet on a quad by writing a UV scale and offset into its material
 * and a second material, and sizes the quad at 16 texture pixels per unit. Generate works in
 * whole-frame units from the grid offset and reruns on inspector edits; Set takes a frame's pixel
 * rectangle.
 */
using UnityEngine;

public class TurnSpriteAnimation : MonoBehaviour
{
    public Vector2Int FrameSize;
    public Vector2Int TextureOffset;
    public Texture2D Texture2D;

    public Vector3 Offset;

    public Material BehindMaterial;

    public void SetOffset(Vector2Int offset)
    {
        TextureOffset = offset;
        Generate();
    }

    void Generate()
    {
        var meshRenderer = GetComponent<MeshRenderer>();
        if (meshRenderer == null || meshRenderer.sharedMaterial == null || meshRenderer.sharedMaterial.mainTexture == null)
            return;

        int textureWidth = meshRenderer.sharedMaterial.mainTexture.width;
        int textureHeight = meshRenderer.sharedMaterial.mainTexture.height;

        Vector4 scale = new Vector4(((float)FrameSize.x / textureWidth), ((float)FrameSize.y / textureHeight), 0, 0);

        // The offset is in frame units, as in Set.
        Vector4 offset = new Vector4(TextureOffset.x, TextureOffset.y, 0, 0);
        meshRenderer.sharedMaterial.SetVector("_UVScale", scale);
        meshRenderer.sharedMaterial.SetVector("_UVOffset", offset);

        BehindMaterial.SetVector("_UVScale", scale);
        BehindMaterial.SetVector("_UVOffset", offset);


        transform.localScale = new Vector3(FrameSize.x / 16f, FrameSize.y / 16f, FrameSize.x / 16f);
    }

    private void OnValidate()
    {
        Generate();
    }
    internal void Set(int x, int y, int w, int h)
    {
        var meshRenderer = GetComponent<MeshRenderer>();

        int textureWidth = Texture2D.width;
        int textureHeight = Texture2D.height;

        Vector4 scale = new Vector4(((float)w / textureWidth), ((float)h / textureHeight), 0, 0);

        // The offset is in frame units, and the row is flipped because the rectangle counts y from
        // the top while UVs count from the bottom. For example, with a 256-pixel-high sheet and a
        // 32x32 frame at y = 64: (256 - 32 - 64) / 256 / 0.125 = 5.
        Vector4 offset = new Vector4(x / (float)textureWidth / scale.x, (textureHeight - h -y) / (float)textureHeight / scale.y, 0, 0);
        meshRenderer.sharedMaterial.SetVector("_UVScale", scale);
        meshRenderer.sharedMaterial.SetVector("_UVOffset", offset);


        BehindMaterial.SetVector("_UVScale", scale);
        BehindMaterial.SetVector("_UVOffset", offset);
        transform.localScale = new Vector3(w / 16f, h / 16f , 1);
    }
}
