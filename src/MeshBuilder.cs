/*
 * Each quad appends four entries to the parallel vertex, normal, UV and color lists, and six
 * indices to triangles, offset by the vertex count before the append. BuildMesh puts everything
 * into a new Mesh as one submesh. Clear empties the lists so the builder can be reused.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collects quads and builds one mesh from them, with 32-bit indices for large grids.
/// </summary>
public class MeshBuilder {
    private readonly List<Vector3> vertices = new List<Vector3>();
    private readonly List<Vector3> normals = new List<Vector3>();
    private readonly List<Vector2> uvs = new List<Vector2>();
    private readonly List<Color> colors = new List<Color>();
    private readonly List<int> triangles = new List<int>();

    public void AddSimpleQuad(Vector3 center, Quaternion rotation, float size, Vector2 uvTopLeft, Vector2 uvBottomRight) {
        AddSimpleQuad(center, rotation, new Vector2(size, size), uvTopLeft, uvBottomRight);
    }

    public void AddSimpleQuad(Vector3 center, Quaternion rotation, Vector2 size, Vector2 uvTopLeft, Vector2 uvBottomRight) {
        // The shorter overloads give white corners and a normal along the rotation's forward axis.
        AddSimpleQuad(center, rotation, size, uvTopLeft, uvBottomRight, null, rotation * Vector3.forward);
    }

    /// <summary>
    /// The quad spans size in its local X and Y around center; cornerColors go top-left, top-right,
    /// bottom-right, bottom-left.
    /// </summary>
    public void AddSimpleQuad(Vector3 center, Quaternion rotation, Vector2 size, Vector2 uvTopLeft, Vector2 uvBottomRight, Color[] cornerColors, Vector3 normal) {
        // For example, the third quad starts at 8 and uses vertices 8 to 11.
        int i = vertices.Count;
        Vector3 right = rotation * Vector3.right * (size.x * 0.5f);
        Vector3 up = rotation * Vector3.up * (size.y * 0.5f);
        // This corner order must match the UV lines below.
        vertices.Add(center - right + up);
        vertices.Add(center + right + up);
        vertices.Add(center + right - up);
        vertices.Add(center - right - up);
        uvs.Add(uvTopLeft);
        uvs.Add(new Vector2(uvBottomRight.x, uvTopLeft.y));
        uvs.Add(uvBottomRight);
        uvs.Add(new Vector2(uvTopLeft.x, uvBottomRight.y));
        for (int c = 0; c < 4; c++) {
            normals.Add(normal);
            // A non-null cornerColors needs at least four entries, and any beyond four are
            // ignored.
            colors.Add(cornerColors != null ? cornerColors[c] : Color.white);
        }
        // (0,1,2) and (0,2,3) split the quad along the top-left to bottom-right diagonal. Both
        // wind clockwise when looking along the rotation's forward axis, the side Unity draws as
        // front.
        triangles.Add(i);
        triangles.Add(i + 1);
        triangles.Add(i + 2);
        triangles.Add(i);
        triangles.Add(i + 2);
        triangles.Add(i + 3);
    }

    public Mesh BuildMesh() {
        Mesh mesh = new Mesh();
        // UInt32 lifts the 65,535-vertex limit of 16-bit indices.
        mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        mesh.SetVertices(vertices);
        mesh.SetNormals(normals);
        mesh.SetUVs(0, uvs);
        mesh.SetColors(colors);
        mesh.SetTriangles(triangles, 0);
        return mesh;
    }

    public void Clear() {
        vertices.Clear();
        normals.Clear();
        uvs.Clear();
        colors.Clear();
        triangles.Clear();
    }
}
