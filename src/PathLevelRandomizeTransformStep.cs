/*
 * Passes one rng, created from the step's seed, to every IRandomizeOnPlace component on this
 * object or its children, in the order they are found.
 */
using UnityEngine;

public class PathLevelRandomizeTransformStep : PathLevelGeneratorStep {

    public override void Clear() {
    }

    public override void Process(PathLevelGenerator generator, int seed) {
        XRandom rng = new XRandom(seed);
        //Call randomize on all attached components.
        foreach (var item in GetComponentsInChildren<IRandomizeOnPlace>()) {
            item.OnRandomize(rng);
        }

    }


}
