/*
 * Moves every transform in Transforms to the position of the first PathLevelEntrance found on this
 * object or its children; Clear does nothing.
 */
using UnityEngine;

public class PathLevelPlaceAtEntrance : PathLevelGeneratorStep {

    public Transform[] Transforms;

    public override void Clear () {

    }

    public override void Process (PathLevelGenerator generator, int seed) {
        //Find the entrance.
        PathLevelEntrance entrance = GetComponentInChildren<PathLevelEntrance> ();
        //move all transforms to this position.
        foreach (var item in Transforms) {
            item.position = entrance.transform.position;
        }
    }

}
