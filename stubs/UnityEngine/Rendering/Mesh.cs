// Stand-in for the Unity engine: Mesh, MeshFilter and CombineInstance. A mesh keeps its vertices and
// per-submesh triangles (and, for the navigation stand-in, all submeshes' indices in Triangles);
// CombineMeshes merges meshes as Unity does. Normals, uvs and colours are not kept. Nothing is uploaded
// or drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        internal List<Vector3> Vertices = new List<Vector3>();
        internal List<int> Triangles = new List<int>();
        readonly List<List<int>> subMeshes = new List<List<int>> { new List<int>() };

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;

        public Vector3[] vertices => Vertices.ToArray();

        public void SetVertices(List<Vector3> inVertices) => Vertices = new List<Vector3>(inVertices);

        public void SetNormals(List<Vector3> inNormals) { }

        public void SetUVs(int channel, List<Vector2> uvs) { }

        public void SetColors(List<Color> inColors) { }

        public void SetTriangles(List<int> triangles, int submesh)
        {
            while (subMeshes.Count <= submesh) subMeshes.Add(new List<int>());
            subMeshes[submesh] = new List<int>(triangles);
            Triangles = subMeshes.SelectMany(s => s).ToList();
        }

        /// <summary>Replaces this mesh's data with the given meshes, transformed by their matrices when
        /// useMatrices; all in submesh 0 when mergeSubMeshes, else one submesh per instance.</summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var verts = new List<Vector3>();
            var subs = new List<List<int>>();
            foreach (CombineInstance ci in combine)
            {
                Mesh m = ci.mesh;
                if (m is null) continue;
                int offset = verts.Count;
                Matrix4x4 matrix = useMatrices ? ci.transform : Matrix4x4.identity;
                verts.AddRange(m.Vertices.Select(v => matrix.MultiplyPoint3x4(v)));
                List<int> indices = m.subMeshes[ci.subMeshIndex].Select(i => i + offset).ToList();
                if (mergeSubMeshes && subs.Count > 0) subs[0].AddRange(indices);
                else subs.Add(indices);
            }
            Vertices = verts;
            subMeshes.Clear();
            subMeshes.AddRange(subs.Count > 0 ? subs : new List<List<int>> { new List<int>() });
            Triangles = subMeshes.SelectMany(s => s).ToList();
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
