// Stand-in for the Unity engine: Texture, Texture2D, Sprite, Graphics and RenderParams. A Texture2D
// keeps its size and pixels (SetPixels/GetPixels, Graphics.CopyTexture copies pixel blocks); one
// without a pixel throws a UnityException on creation, as the engine does; a Sprite its texture and
// rect. Graphics draw calls are accepted and draw nothing.
using System;

namespace UnityEngine
{
    public class UnityException : SystemException
    {
        public UnityException(string message) : base(message) { }
    }

    public enum TextureFormat { RGBA32 = 4, RGBAFloat = 20 }

    public enum FilterMode { Point = 0 }

    public enum TextureWrapMode { Repeat = 0 }

    public class Texture : Object
    {
        internal int pixelWidth, pixelHeight;

        public int width => pixelWidth;
        public int height => pixelHeight;
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width < 1 || height < 1)
                throw new UnityException("Failed to create texture because of invalid parameters.");
            pixelWidth = width;
            pixelHeight = height;
        }

        // Allocated on the first write: a new texture reads as transparent black.
        Color[] Pixels => pixels ??= new Color[pixelWidth * pixelHeight];

        public void SetPixels(Color[] colors) => SetPixels(colors, 0);

        /// <summary>Only mip level 0 exists.</summary>
        public void SetPixels(Color[] colors, int miplevel) =>
            Array.Copy(colors, Pixels, Math.Min(colors.Length, Pixels.Length));

        public Color[] GetPixels() => (Color[])Pixels.Clone();

        public Color GetPixel(int x, int y) => Pixels[y * pixelWidth + x];

        /// <summary>Pixels are kept on the CPU side only, so there is nothing to upload.</summary>
        public void Apply() { }

        internal void CopyBlock(int srcX, int srcY, int w, int h, Texture2D dst, int dstX, int dstY)
        {
            for (int y = 0; y < h; y++)
                Array.Copy(Pixels, (srcY + y) * pixelWidth + srcX, dst.Pixels, (dstY + y) * dst.pixelWidth + dstX, w);
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, name = texture != null ? texture.name : "" };
    }

    public struct RenderParams
    {
        public RenderParams(Material mat)
        {
            material = mat;
        }

        public Material material { get; set; }
    }

    public static class Graphics
    {
        /// <summary>Copies a pixel block between element 0, mip 0 of two textures. As Unity, a region
        /// that does not fit inside either texture is not copied.</summary>
        public static void CopyTexture(Texture2D src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight,
            Texture2D dst, int dstElement, int dstMip, int dstX, int dstY)
        {
            bool fits = srcX >= 0 && srcY >= 0 && srcX + srcWidth <= src.width && srcY + srcHeight <= src.height
                && dstX >= 0 && dstY >= 0 && dstX + srcWidth <= dst.width && dstY + srcHeight <= dst.height;
            if (fits) src.CopyBlock(srcX, srcY, srcWidth, srcHeight, dst, dstX, dstY);
        }

        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count) { }

        public static void RenderMeshInstanced<T>(ref RenderParams rparams, Mesh mesh, int submeshIndex, T[] instanceData,
            int instanceCount = -1, int startInstance = 0) where T : unmanaged { }
    }
}
