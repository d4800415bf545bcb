/*
 * Holds the tile and transition matchers found among its children, along with the foliage
 * thresholds, counts and materials that generator steps read. OnValidate refreshes both arrays
 * and, in play mode, deactivates every matcher's object. LayoutItems sets the tiles out in one row
 * and the transitions in a second row for editing.
 */
using SmallHedge.SoundManager;
using UnityEngine;
using UnityEngine.Rendering;

public class PathLevelMatcherLibrary : MonoBehaviour {

    public PathLevelTileMatcher[] Tiles;
    public PathLevelTileTransitionMatcher[] Transitions;

    public float Size = 10;
    public float Step = 12;

    public bool GeneratePools = true;
    public bool GenerateWalls = true;

    [Header("Foliage")]
    public float FoliageThreshold = 0.1f;
    public float FoliageThreshold2 = 0.1f;
    public float FoliageMultiplier = 2;
    public int TriesPerSubdivision = 8;

    [Header("Materials")]
    public Material GroundMaterial;
    public Material GroundCoverageMaterial;
    public Material FoliageMaterial;

    void OnValidate() {
        //Grab tile matchers.
        Tiles = GetComponentsInChildren<PathLevelTileMatcher>();
        Transitions = GetComponentsInChildren<PathLevelTileTransitionMatcher>();
        // Matcher objects are deactivated only in play mode, so they stay visible while editing.
        if (Application.isPlaying) {
            //Disable at runtime.
            foreach (var item in Tiles) {
                item.gameObject.SetActive(false);
            }
            foreach (var item in Transitions) {
                item.gameObject.SetActive(false);
            }
        }
    }
    public void LayoutItems() {
        Tiles = GetComponentsInChildren<PathLevelTileMatcher>();
        Transitions = GetComponentsInChildren<PathLevelTileTransitionMatcher>();
        Vector3 start = transform.position;
        // Tiles are spaced Step apart along -x, starting half a step from this object.
        start += Vector3.left * Step * 0.5f;
        foreach (var item in Tiles) {
            item.transform.position = start;
            start += Vector3.left * Step;
        }

        start = transform.position;
        start += Vector3.forward * Step * 2;
        foreach (var item in Transitions) {
            // Each transition takes Step * _StepMultiplier of the row and is centred in it; with
            // Step 12 and multiplier 2, start moves 24 left and the item sits 12 back from there.
            start += Vector3.left * Step * item._StepMultiplier;
            item.transform.position = (start - Vector3.left * Step * item._StepMultiplier * 0.5f);
            item.transform.forward = item.Diagonal ? new Vector3(1, 0, 1).normalized : Vector3.back;
        }
    }

}
