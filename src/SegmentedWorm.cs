/*
 * Makes a chain of WormSegments trail this transform. The head sits 0.45 above the object, and
 * each later segment eases toward a point Distance behind the one before it. Initialize hands over
 * the segments and stacks them all at the object's position; LateUpdate does nothing until then.
 */
using UnityEngine;

public class SegmentedWorm : MonoBehaviour
{
    public float Distance = 1f;
    public float Smooth = 12f;

    private WormSegment[] segments;
    private Vector3 lastPosition = Vector3.zero;
    public WormSegment[] Segments { get { return segments; } }

    public void Initialize(WormSegment[] segments)
    {
        this.segments = segments;

        foreach (WormSegment segment in segments)
            segment.Position = transform.position;
    }

    private void LateUpdate()
    {
        if (segments == null || segments[0] == null)
            return;

        segments[0].Position = transform.position + Vector3.up * 0.45f;

        for (int i = 1; i < segments.Length; i++)
        {
            Vector3 prev = segments[i - 1].Position;
            Vector3 offset = segments[i].Position - prev;
            Vector3 targetPos = prev + offset.normalized * Distance;

            // Slack rule: with Distance 1, a segment 0.4 from its predecessor stays put.
            if (offset.magnitude > Distance * 0.5d)
            {
                WormSegment segment = segments[i];
                segment.Position = Vector3.Lerp(segment.Position, targetPos, Time.deltaTime * Smooth);
                segment.UpdateDirection(segment.Position - segments[i - 1].Position);
                // Scale shrinks along the chain, wobbles by ±0.125 and is 75% on odd segments. For
                // segment 2 of 6, the base is 1.25 − 2/6/3 ≈ 1.14.
                segments[i].LocalScale = Vector3.Lerp(segments[i].LocalScale, new Vector3(1f, 1.5f, 1f) * (1.25f - (float)i / segments.Length / 3f + Mathf.Sin(Time.time * 8f + i * 2f) * 0.125f) * (i % 2 == 0 ? 1f : 0.75f), Time.deltaTime * 10f);
            }
        }

        // The head faces the direction moved since the last frame.
        segments[0].UpdateDirection(transform.position - lastPosition);
        lastPosition = transform.position;
    }
}
