/*
 * Picks one of Sprites with the placement random source and assigns it to the SpriteRenderer.
 */
using UnityEngine;

public class RandomSprite : MonoBehaviour, IRandomizeOnPlace {
  public Sprite[] Sprites;

  public void OnRandomize(XRandom random) {
    GetComponent<SpriteRenderer>().sprite = random.Item(Sprites);
  }
}
