/*
 * DoSquash snaps the scale to a squashed form of the base scale, and Update eases it back at rate
 * 10 per second. The base is recorded only on the first enable.
 */
using UnityEngine;

public class Squash : MonoBehaviour
{
    public float Multiplier = 1f;

    private float amount;
    private Vector3 baseScale;
    private Vector3 squashAmount = new Vector3(0.125f, 1.85f, 0.125f);
    private float smooth = 10f;
    private bool hasSetBaseScale = false;

    private void OnEnable()
    {
        if (!hasSetBaseScale)
        {
            baseScale = transform.localScale;
            hasSetBaseScale = true;
        }
    }

    private void Update()
    {
        transform.localScale = Vector3.Lerp(transform.localScale, baseScale, Time.deltaTime * smooth);
    }

    public void DoSquash(float amount = 1f)
    {
        if (!Singleton<Settings>.Instance.QualitySquash.Value)
            return;
        // With Multiplier 1 and amount 1, a base of (1, 1, 1) becomes (0.125, 1.85, 0.125). Lerp
        // clamps Multiplier to the range 0 to 1.
        transform.localScale = Vector3.Lerp(baseScale, Vector3.Scale(baseScale, squashAmount) * amount, Multiplier);
    }
}
