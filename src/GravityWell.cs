/*
 * Each physics step, pulls every rigidbody-attached collider on LayerMask within a sphere toward
 * the well's center. The force is Strength times RadialStrength, evaluated at the normalized
 * distance.
 */
using UnityEngine;
public class GravityWell : DamageSource
{
    public float Strength = 10;
    public float Radius = 5;

    public AnimationCurve RadialStrength;
    
    public LayerMask LayerMask;
    
    Collider[] colliders = new Collider[256];

    void FixedUpdate()
    {
        // The query and the falloff both use Radius scaled by x. At most 256 colliders are seen
        // per step.
        float radius = Radius * transform.lossyScale.x;
        int count = Physics.OverlapSphereNonAlloc(transform.position, radius, colliders, LayerMask, QueryTriggerInteraction.Ignore);
        Vector3 position = transform.position;

        for (int i = 0; i < count; i++)
        {
            Collider collider = colliders[i];
            if (!collider.attachedRigidbody)
            {
                continue;
            }

            // Distance is measured to the collider's closest point. For example, a radius of 10
            // and a closest point 4 away evaluate the curve at 0.4. When the center lies inside a
            // collider, the vector is zero, so that body gets no force.
            Vector3 toWell = (position - collider.ClosestPoint(position));
            float distance = Mathf.Clamp01(toWell.magnitude / radius);

            Vector3 force = toWell.normalized * RadialStrength.Evaluate(distance) * Strength;
            collider.attachedRigidbody.AddForce(force, ForceMode.Force);
        }
    }
}
