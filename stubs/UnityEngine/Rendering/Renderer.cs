// Stand-in for the Unity engine: Renderer and its kinds (MeshRenderer, SpriteRenderer, LineRenderer,
// TrailRenderer). They keep what the game sets (materials, property blocks, shadow modes, sprites,
// colours, line points and widths) and give it back; nothing is drawn.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        readonly MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();

        public bool enabled { get; set; } = true;

        public Material sharedMaterial { get; set; }

        Material[] materialList;

        public Material[] sharedMaterials
        {
            get => materialList ?? new[] { sharedMaterial };
            set { materialList = value; sharedMaterial = value.Length > 0 ? value[0] : null; }
        }

        /// <summary>As Unity: the first read replaces the shared material with this renderer's own copy.</summary>
        public Material material
        {
            get
            {
                Material shared = sharedMaterial;
                if (shared is null || shared.instanceOwner == this) return shared;
                return sharedMaterial = new Material(shared) { name = shared.name + " (Instance)", instanceOwner = this };
            }
        }

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public bool receiveShadows { get; set; } = true;

        public void SetPropertyBlock(MaterialPropertyBlock properties) => propertyBlock.CopyFrom(properties);

        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.CopyFrom(propertyBlock);
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public Vector2 size { get; set; } = new Vector2(1f, 1f);
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = { new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 1f) };

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public Vector3 GetPosition(int index) => positions[index];

        public void SetPosition(int index, Vector3 position) => positions[index] = position;

        /// <summary>Sets as many points as both the array and positionCount hold; the count stays.</summary>
        public void SetPositions(Vector3[] newPositions) =>
            Array.Copy(newPositions, positions, Math.Min(newPositions.Length, positions.Length));

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
    }

    public class TrailRenderer : Renderer
    {
        public bool emitting { get; set; } = true;
    }
}
