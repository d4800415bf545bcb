/*
 * Each frame turns this object's forward a fraction of the way toward the target, easing its
 * facing.
 */
using UnityEngine;
public class InterpolatedLookAt : MonoBehaviour
{
    public Transform Target;
    public float Smooth = 5;

    void Update()
    {
        if (Target == null)
            return;
        var direction = Target.position - transform.position;


        transform.forward = Vector3.Slerp(transform.forward, direction.normalized, Time.deltaTime * Smooth);
    }
}
