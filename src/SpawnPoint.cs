/*
 * Supplies spawn positions from this object's child transforms, nearest to the local origin first,
 * each dropped onto the ground where possible. The list is built on first read and again at Start,
 * and a sound can announce the point.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SpawnPoint : MonoBehaviour
{
    public Animator Animator;
    public LayerMask GroundMask;
    public SoundEffect TelegraphSound;

    private Vector3[] positions;
    public Vector3[] Positions
    {
        get
        {
            if(positions == null)
            {
                CachePositions();
            }
            return positions;
        }
    }

    private void CachePositions()
    {
        List<Vector3> positions = new List<Vector3>();
        foreach (var point in GetComponentsInChildren<Transform>().Skip(1).OrderBy(t => t.localPosition.magnitude))
        {
            var position = point.position;
            // The ray starts 3 units above the point and reaches 4, so it finds ground at most 1
            // unit below the point; otherwise the raw position is kept.
            if (Physics.Raycast(position + Vector3.up * 3, Vector3.down, out RaycastHit hit, 4, GroundMask, QueryTriggerInteraction.Ignore))
            {
                position = hit.point;
            }

            positions.Add(position);
        }
        this.positions = positions.ToArray();
    }
    void Start()
    {
        CachePositions();
    }

    public void Telegraph()
    {
        if(TelegraphSound != null)
        {
            TelegraphSound.Play(transform.position);
        }
    }
}
