using UnityEngine;

public class FlashOnHurt : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        Health health = GetComponent<Health>();
        FlashSprite flashSprite = GetComponent<FlashSprite>();

        // Flashes on every Modified event, healing included, since the delta is not checked.
        health.Modified += (Health h, DamageInfo di) =>
        {
            flashSprite.Flash();
        };
    }
}
