/*
 * Applies a seeded yaw and a uniform scale when the object is placed.
 */
using UnityEngine;

/// <summary>
/// Randomly rotate and scale the game object.
/// </summary>
public class RandomTransform : MonoBehaviour, IRandomizeOnPlace {
  public float MinRotation = -45f;
  public float MaxRotation = 45f;
  public float MinScale = 0.8f;
  public float MaxScale = 1.25f;
  public float RotationStep = 1f;

  public void OnRandomize(XRandom random) {
    // The angle snaps to multiples of RotationStep: a draw of 12.6 with step 5 rounds to 15
    // degrees. It is added to the current rotation rather than replacing it.
    transform.localRotation *= Quaternion.Euler(0f, Mathf.Round(random.Range(MinRotation, MaxRotation) / RotationStep) * RotationStep, 0f);
    float scale = random.Range(MinScale, MaxScale);
    transform.localScale = Vector3.one * scale;
  }
}
