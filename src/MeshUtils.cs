/*
 * The merge runs in two passes. First, meshes are merged per material into one mesh each, already
 * moved into destination's local space. Then those meshes are merged without flattening, so
 * submesh i lines up with materials[i]. Destination must already carry a MeshFilter and a
 * MeshRenderer.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public static class MeshUtils
{
    /// <summary>
    /// Merges the meshes under source into destination's MeshFilter, one submesh per material, and
    /// switches the source renderers off. Source objects without a MeshRenderer are skipped.
    /// </summary>
    public static void CombineMeshes(Transform source, Transform destination)
    {
        var instancesByMaterial = new Dictionary<Material, List<CombineInstance>>();
        // Each filter's local-to-world matrix, multiplied by this one, maps its vertices into
        // destination space.
        Matrix4x4 toDestination = destination.worldToLocalMatrix;
        foreach (MeshFilter filter in source.GetComponentsInChildren<MeshFilter>())
        {
            MeshRenderer renderer = filter.GetComponent<MeshRenderer>();
            if (renderer == null || filter.sharedMesh == null)
                continue;

            // Grouping uses only the renderer's first material, and with the CombineInstance
            // default only submesh 0 of each mesh is taken.
            if (!instancesByMaterial.TryGetValue(renderer.sharedMaterial, out List<CombineInstance> instances))
            {
                instances = new List<CombineInstance>();
                instancesByMaterial.Add(renderer.sharedMaterial, instances);
            }
            instances.Add(new CombineInstance
            {
                mesh = filter.sharedMesh,
                transform = toDestination * filter.transform.localToWorldMatrix
            });
            // Source objects stay in place; only their renderers stop drawing.
            renderer.enabled = false;
        }

        var materials = new List<Material>();
        var subMeshes = new List<CombineInstance>();
        foreach (var pair in instancesByMaterial)
        {
            var subMesh = new Mesh { indexFormat = IndexFormat.UInt32 };
            subMesh.CombineMeshes(pair.Value.ToArray());
            // Identity, since the group mesh is already in destination space.
            subMeshes.Add(new CombineInstance { mesh = subMesh, transform = Matrix4x4.identity });
            materials.Add(pair.Key);
        }

        var mesh = new Mesh { indexFormat = IndexFormat.UInt32 };
        mesh.CombineMeshes(subMeshes.ToArray(), false);
        destination.GetComponent<MeshFilter>().sharedMesh = mesh;
        destination.GetComponent<MeshRenderer>().sharedMaterials = materials.ToArray();
    }
}
