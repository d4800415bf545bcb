/*
 * Clear removes the data of every NavMeshSurface on this object, and Process rebuilds each of
 * them.
 */
using Unity.AI.Navigation;
using UnityEngine;

public class PathLevelNavMeshStep : PathLevelGeneratorStep {

    public override void Clear() {
        base.Clear();
        //Remove all navmesh data.
        foreach (var item in GetComponents<NavMeshSurface>()) {
            item.RemoveData();
        }
    }

    public override void Process(PathLevelGenerator generator, int seed) {
        //Recalculate all navmesh objects.
        foreach (var item in GetComponents<NavMeshSurface>()) {
            item.BuildNavMesh();
        }
    }

}
