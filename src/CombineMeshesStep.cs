/*
 * Generation step that runs the base processing, then combines the meshes under Source into
 * Destination through MeshUtils.
 */
using UnityEngine;

public class CombineMeshesStep : PathLevelGeneratorStep
{
    public Transform Source;
    public Transform Destination;

    public override void Process(PathLevelGenerator generator, int seed)
    {
        base.Process(generator, seed);

        MeshUtils.CombineMeshes(Source, Destination);
    }
}
