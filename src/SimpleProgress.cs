/*
 * Draws a sprite progress bar whose colors fade toward visible or clear and whose width follows
 * Value clamped to 0–1. Once Value reaches 1, the bar flashes, pops to double size and pulses.
 */
using UnityEngine;

public class SimpleProgress : MonoBehaviour
{
    public SpriteRenderer Background;
    public SpriteRenderer Bar;
    public Transform BarTransform;
    public FlashSprite FlashSprite;

    public bool IsVisible;
    public float Value;

    float lastValue;

    Vector3 baseScale;

    void Start()
    {
        baseScale = transform.localScale;
    }

    void Update()
    {
        Background.color = Color.Lerp(Background.color, IsVisible ? Color.black : Color.clear, Time.deltaTime * 15);

        // At full, the bar's brightness swings between 0.5 and 1.5 times white.
        float pulse = Value >= 1f ? Mathf.Sin(Time.time * 10f) : 0f;
        Bar.color = Color.Lerp(Bar.color, IsVisible ? Color.white * (1f - pulse*0.5f) : Color.clear, Time.deltaTime * 15);

        // Rising edge only: lastValue stops this from repeating while Value stays full.
        if (Value >= 1f && lastValue < 1f)
        {
            if (FlashSprite != null)
            {
                FlashSprite.Flash();
            }
            // For this frame the bar's height target becomes 3.5 (1 + 10 × 0.25), after which it
            // eases back.
            pulse =  10f;
            transform.localScale = baseScale * 2;
        }
      
        transform.localScale = Vector3.Lerp(transform.localScale, baseScale, Time.deltaTime * 8f);
        
        BarTransform.localScale = new Vector3(Mathf.Clamp01(Value), Mathf.Lerp(BarTransform.localScale.y, 1f + pulse * 0.25f, Time.deltaTime * 10f), 1f);

        lastValue = Value;
    }
}
