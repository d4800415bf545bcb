// Stand-in for the Unity engine: Mesh, MeshFilter and CombineInstance. A mesh keeps its vertices,
// normals, uvs, colours and per-submesh triangles (and, for the physics stand-in, all vertices and all
// submeshes' indices in Vertices/Triangles); CombineMeshes merges meshes as Unity does. Nothing is
// uploaded or drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        internal List<Vector3> Vertices = new List<Vector3>();
        internal List<int> Triangles = new List<int>();
        readonly List<Vector3> normalList = new List<Vector3>();
        readonly List<Vector2> uvList = new List<Vector2>();
        readonly List<Color> colorList = new List<Color>();
        readonly List<List<int>> subMeshes = new List<List<int>> { new List<int>() };

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;

        public Vector3[] vertices => Vertices.ToArray();
        public Vector3[] normals => normalList.ToArray();
        public Vector2[] uv => uvList.ToArray();
        public Color[] colors => colorList.ToArray();
        public int[] triangles => Triangles.ToArray();
        public int subMeshCount => subMeshes.Count;

        public Bounds bounds
        {
            get
            {
                if (Vertices.Count == 0) return new Bounds(Vector3.zero, Vector3.zero);
                Vector3 min = Vertices[0], max = Vertices[0];
                foreach (Vector3 v in Vertices)
                {
                    min = new Vector3(System.Math.Min(min.x, v.x), System.Math.Min(min.y, v.y), System.Math.Min(min.z, v.z));
                    max = new Vector3(System.Math.Max(max.x, v.x), System.Math.Max(max.y, v.y), System.Math.Max(max.z, v.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        public void SetVertices(List<Vector3> inVertices) => Vertices = new List<Vector3>(inVertices);

        public void SetNormals(List<Vector3> inNormals) => Replace(normalList, inNormals);

        /// <summary>Only channel 0 is kept; the game uses no other.</summary>
        public void SetUVs(int channel, List<Vector2> uvs)
        {
            if (channel == 0) Replace(uvList, uvs);
        }

        public void SetColors(List<Color> inColors) => Replace(colorList, inColors);

        public void SetTriangles(List<int> triangles, int submesh)
        {
            while (subMeshes.Count <= submesh) subMeshes.Add(new List<int>());
            subMeshes[submesh] = new List<int>(triangles);
            Triangles = subMeshes.SelectMany(s => s).ToList();
        }

        public int[] GetTriangles(int submesh) => subMeshes[submesh].ToArray();

        /// <summary>Replaces this mesh's data with the given meshes, transformed by their matrices when
        /// useMatrices; all in submesh 0 when mergeSubMeshes, else one submesh per instance.</summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var uvs = new List<Vector2>();
            var cols = new List<Color>();
            var subs = new List<List<int>>();
            bool anyNormals = false, anyUvs = false, anyColors = false;
            foreach (CombineInstance ci in combine)
            {
                Mesh m = ci.mesh;
                if (m is null) continue;
                int offset = verts.Count, count = m.Vertices.Count;
                Matrix4x4 matrix = useMatrices ? ci.transform : Matrix4x4.identity;
                verts.AddRange(m.Vertices.Select(v => matrix.MultiplyPoint3x4(v)));
                anyNormals |= m.normalList.Count == count && count > 0;
                anyUvs |= m.uvList.Count == count && count > 0;
                anyColors |= m.colorList.Count == count && count > 0;
                norms.AddRange(m.normalList.Count == count ? m.normalList.Select(n => matrix.MultiplyVector(n).normalized) : Enumerable.Repeat(Vector3.zero, count));
                uvs.AddRange(m.uvList.Count == count ? m.uvList : Enumerable.Repeat(new Vector2(0f, 0f), count));
                cols.AddRange(m.colorList.Count == count ? m.colorList : Enumerable.Repeat(Color.white, count));
                List<int> indices = m.subMeshes[ci.subMeshIndex].Select(i => i + offset).ToList();
                if (mergeSubMeshes && subs.Count > 0) subs[0].AddRange(indices);
                else subs.Add(indices);
            }
            Vertices = verts;
            Replace(normalList, anyNormals ? norms : new List<Vector3>());
            Replace(uvList, anyUvs ? uvs : new List<Vector2>());
            Replace(colorList, anyColors ? cols : new List<Color>());
            subMeshes.Clear();
            subMeshes.AddRange(subs.Count > 0 ? subs : new List<List<int>> { new List<int>() });
            Triangles = subMeshes.SelectMany(s => s).ToList();
        }

        static void Replace<T>(List<T> target, List<T> source)
        {
            target.Clear();
            target.AddRange(source);
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}
