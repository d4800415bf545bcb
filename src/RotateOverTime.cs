/*
 * Spins the object in local space by Speed degrees per second, scaled by frame time.
 */
using UnityEngine;

public class RotateOverTime : MonoBehaviour
{
    public Vector3 Speed = new Vector3(0f, 180f, 0f);

    void Update()
    {
        transform.localRotation *= Quaternion.Euler(Speed * Time.deltaTime);
    }
}
