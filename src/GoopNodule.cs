/*
 * Grows a branching patch of goop. Once initialized, a nodule waits SpreadInterval, then raycasts
 * from above itself toward a random nearby point and spawns a pooled child on the surface it hits.
 * That child then starts its own spreading. Parent and Children links form the tree, and the
 * LineRenderer draws a strand from each child to its parent. Spawn and Despawn cut the links in
 * both directions, so a reused nodule starts with no relatives.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GoopNodule : MonoBehaviour, IPoolObject<GoopNodule>
{
    public ObjectPool<GoopNodule> Pool { get => pool; set => pool = value; }
    public LayerMask CollisionMask;
    public LayerMask GoopMask;
    public LineRenderer LineRenderer;
    public Transform ScaleCarrier;
    public float SpreadInterval = 1f;
    public int SpreadCount = 2;
    public int SpreadAngleDivisions = 7;
    public GoopNodule Parent;
    public List<GoopNodule> Children = new List<GoopNodule>();
    private ObjectPool<GoopNodule> pool;
    /// <summary>
    /// Seconds since Spawn. Update adjusts strand widths only while this is at most 3.
    /// </summary>
    private float age;

    private void Update()
    {
        age += Time.deltaTime;
        if (Parent == null || age > 3f)
        {
            return;
        }

        LineRenderer.startWidth = ScaleCarrier.lossyScale.x;
        LineRenderer.endWidth = Parent.ScaleCarrier.transform.lossyScale.x;
    }

    private IEnumerator Spread()
    {
        yield return new WaitForSeconds(SpreadInterval);

        // Each pass uses up one spread, even if none of its 10 tries hits anything. Spread reads
        // pool, so Pool must be set before Initialize starts it.
        while (SpreadCount-- > 0 && pool.Inactive.Count > 0)
        {
            Vector3 position = transform.position + transform.up * 2f;

            for (int i = 0; i < 10; i++)
            {
                Vector3 rotation = transform.rotation * Quaternion.Euler(0f, Random.Range(0f, 360f), 0f) * Vector3.right;
                float distance = Random.Range(1f, 2f);
                // The aim point lies on a random heading in the nodule's own plane. For example,
                // distance 2 and scale 1 give (1 + 0.5) * 0.35 = 0.525 units out. With a parent,
                // it is pushed one more unit away from the parent, so branches fan outward.
                Vector3 target = transform.position + rotation * (distance / 2f + transform.localScale.x / 2f) * 0.35f;
                if (Parent != null)
                {
                    Vector3 parentTarget = target - Parent.transform.position;
                    target += parentTarget.normalized;
                }

                Vector3 delta = target - position;

                RaycastHit[] hits = Physics.RaycastAll(position, delta.normalized, 5f, CollisionMask, QueryTriggerInteraction.Ignore);
                if (hits.Length > 0)
                {
                    Vector3 hitPoint = hits[0].point + hits[0].normal * 0.125f;
                    GoopNodule goopNodule = Singleton<ObjectPoolManager>.Instance.GoopNodules.Spawn(hitPoint, Quaternion.identity);
                    goopNodule.transform.up = hits[0].normal;
                    goopNodule.transform.RotateAround(goopNodule.transform.position, goopNodule.transform.up, Random.Range(0f, 360f));

                    goopNodule.Parent = this;
                    goopNodule.SpreadCount = Random.value < 0.5f ? 2 : 1;
                    goopNodule.SpreadInterval = Random.Range(0.3f, 1f);

                    goopNodule.transform.localScale = Vector3.one * distance;

                    Children.Add(goopNodule);

                    goopNodule.Initialize();

                    break;
                }
            }

            yield return new WaitForSeconds(SpreadInterval);
        }
    }

    public void Spawn()
    {
        age = 0f;
        foreach (var child in Children)
        {
            child.Parent = null;
        }

        Parent = null;
        Children.Clear();
    }

    public void Despawn()
    {
        Parent = null;
        foreach (var child in Children)
        {
            child.Parent = null;
        }

        Children.Clear();
        StopAllCoroutines();
    }

    public void Initialize()
    {
        if (Parent == null)
        {
            LineRenderer.enabled = false;
        }
        else
        {
            LineRenderer.SetPositions(new Vector3[] { transform.position, Parent.transform.position });
            // Widths start at zero, and Update then sets them from both ends' world scale, so the
            // strand grows in along with the nodules.
            LineRenderer.startWidth = 0;
            LineRenderer.endWidth = 0;

            LineRenderer.enabled = true;
        }

        StartCoroutine(Spread());
    }
}
