/*
 * Once, at Start, moves the object 4 units down from the point that FlatY gives for its position.
 */
using UnityEngine;

public class FluidSurface : MonoBehaviour
{
    void Start()
    {
        transform.position = transform.position.FlatY() + Vector3.down * 4;
    }
}
