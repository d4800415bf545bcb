/*
 * Makes a chain of transforms trail its first link with damping. Each LateUpdate, the root follows
 * this object. Every later link then eases toward its rest offset from the link before it and is
 * held at that offset's length, and the earlier link is turned to point at it. Rest offsets and
 * rotations are captured once into a parallel array of segments, which is rebuilt whenever the
 * transform list changes length. Editor gizmos draw the simulated chain.
 */
using System;
using UnityEngine;

[Serializable]
internal class ChainTransform
{
    public Transform Transform;
    public ChainTransform Parent;
    public Vector3 LocalPosition;

    public Vector3 Position;
    public Quaternion Rotation;
    public Quaternion LocalRotation;
}

public class DampedChain : MonoBehaviour
{
    public Transform[] Transforms;
    public int Length => Transforms.Length;

    public float Smooth = 10;

    ChainTransform[] segments;

    void CreateChain()
    {
        // LocalPosition is the offset from the previous link in that link's own rotation frame, so
        // rotating the parent later swings the rest position with it; the first link has none.
        segments = new ChainTransform[Length];
        for (int i = 0; i < Length; i++)
        {
            segments[i] = new ChainTransform
            {
                Transform = Transforms[i],
                Parent = i == 0 ? null : segments[i-1],
                Position = Transforms[i].position,
                LocalPosition = i == 0 ? Vector3.zero : Quaternion.Inverse(Transforms[i-1].rotation) * (Transforms[i].position - Transforms[i-1].position),
                Rotation = Transforms[i].rotation,
                LocalRotation = Transforms[i].localRotation,
                
            };
        }
    }


    private void LateUpdate()
    {
        if (segments == null || segments.Length != Length)
            CreateChain();

        segments[0].Position = transform.position;
        segments[0].Rotation = transform.rotation;

        for (int i = 1; i < Length; i++)
        {
            ChainTransform segment = segments[i];

            Vector3 position = Vector3.Lerp(segment.Position, segment.Parent.Position + segment.Parent.Rotation * segment.LocalPosition, Time.deltaTime * Smooth);

            Vector3 delta = position - segment.Parent.Position;
            // Renormalising the delta keeps each link at its rest distance from its parent, so the
            // lerp above only changes direction, not length.
            segment.Position = segment.Parent.Position + delta.normalized * segment.LocalPosition.magnitude;
            segment.Rotation = Quaternion.Slerp(segment.Rotation, segment.Parent.Rotation * segment.LocalRotation, Time.deltaTime * Smooth);
            segment.Transform.position = segment.Position;
        }

        for (int i = 1; i < Length; i++)
        {
            Gizmos.color = Color.Lerp(Color.cyan, Color.magenta, (float)i / Length);
            var from = segments[i - 1];
            var to = segments[i];
            // line up with segments.
            from.Transform.up = to.Position - from.Position; 
                    
        }
    }

    private void OnDrawGizmos()
    {
        if (segments == null || segments.Length != Length)
            return;
        for (int i = 1; i < Length; i++)
        {
            Gizmos.color = Color.Lerp(Color.cyan, Color.magenta, (float)i / Length);
            var from = segments[i - 1];
            var to = segments[i];
            Gizmos.DrawLine(from.Position, to.Position);
            Gizmos.DrawSphere(to.Position, 0.1f);
        }
    }
}
