// Stand-in for the Unity engine: Material, MaterialPropertyBlock and Shader. A material keeps its
// named colour, vector and texture properties; a property block its colours; Shader the global
// keywords that are switched on. No shader code exists or runs.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            vectors = new Dictionary<string, Vector4>(source.vectors);
            textures = new Dictionary<string, Texture>(source.textures);
        }

        public Shader shader { get; }

        /// <summary>The renderer that made this copy through Renderer.material.</summary>
        internal Renderer instanceOwner;

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public Texture mainTexture => GetTexture("_MainTex");

        public void SetColor(string name, Color value) => vectors[name] = new Vector4(value.r, value.g, value.b, value.a);

        public Color GetColor(string name)
        {
            Vector4 v = GetVector(name);
            return new Color(v.x, v.y, v.z, v.w);
        }

        public void SetVector(string name, Vector4 value) => vectors[name] = value;

        public Vector4 GetVector(string name) => vectors.TryGetValue(name, out Vector4 v) ? v : default;

        public void SetTexture(string name, Texture value) => textures[name] = value;

        public Texture GetTexture(string name) => textures.TryGetValue(name, out Texture t) ? t : null;
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public void SetColor(string name, Color value) => colors[name] = value;

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            colors.Clear();
            foreach (var pair in other.colors) colors[pair.Key] = pair.Value;
        }
    }

    public sealed class Shader : Object
    {
        static readonly HashSet<string> enabledKeywords = new HashSet<string>();

        static Shader()
        {
            Host.Resetting += enabledKeywords.Clear;
        }

        /// <summary>A shader object carrying the name; there is no shader code to look up.</summary>
        public static Shader Find(string name) => new Shader { name = name };

        public static void SetKeyword(ref GlobalKeyword keyword, bool value)
        {
            if (value) enabledKeywords.Add(keyword.name);
            else enabledKeywords.Remove(keyword.name);
        }

        public static bool IsKeywordEnabled(string keyword) => enabledKeywords.Contains(keyword);
    }
}
