/*
 * After other updates set this object's rotation, blends from last frame's final rotation toward
 * the new one, so sudden turns lag and ease in.
 */
using UnityEngine;

public class MemoryDamper : MonoBehaviour
{
    public bool DebugRotation;
    public float Smooth = 5;
    Quaternion lastRotation;

    private void Start()
    {
        lastRotation = transform.rotation;
    }

    private void LateUpdate()
    {
        transform.rotation = Quaternion.Slerp(lastRotation, transform.rotation, Time.deltaTime * Smooth);
        if (DebugRotation)
            Debug.Log($"{transform.rotation.eulerAngles}");
        lastRotation = transform.rotation;
    }
}
