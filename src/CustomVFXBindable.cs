/*
 * Exposes a GameObject's position, direction, color, radius and velocity through
 * ICustomVFXBindable. Velocity comes from the Rigidbody when one was found at Start. Otherwise it
 * comes from the position change measured each FixedUpdate. Setting Velocity only writes that
 * fallback value, which the next FixedUpdate overwrites.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class CustomVFXBindable : MonoBehaviour, ICustomVFXBindable
{
    public Color Color;
    public float Radius;

    public bool Enabled { get; set; } = true;

    private Rigidbody body;

    public Vector3 Position
    {
        get
        {
            if (transform != null)
            {
                return transform.position;
            }
            
            return Vector3.zero;
        }
        set
        {
            if (transform == null)
            {
                return;
            }
            transform.position = value;
        }
    }

    private Vector3 velocity = Vector3.zero;
    public Vector3 Velocity
    {
        get
        {
            if (body != null)
            {
                return body.velocity;
            }

            return velocity;
        }
        set
        {
            velocity = value;
        }
    }

    public Vector3 Direction
    {
        get
        {
            if (transform != null)
            {
                return transform.forward;
            }
            return Vector3.forward;
        }
        set
        {
            if (transform == null)
            {
                return;
            }
            transform.forward = value;
        }
    }

    public Color VFXColor { get => Color; set => Color = value; }

    public float VFXRadius { get => Radius; set => Radius = value; }

    private Vector3 lastPosition;

    void Start()
    {
        lastPosition = transform.position;
        // Body is fetched here, so before Start the Velocity getter returns the fallback field.
        body = GetComponent<Rigidbody>();
    }

    void FixedUpdate()
    {
        if (transform == null)
        {
            // Once the transform is gone, Enabled is cleared and the last measured velocity is
            // kept.
            Enabled = false;
            return;
        }

        Vector3 delta = (transform.position - lastPosition);
        // Inside FixedUpdate, Time.deltaTime is the fixed step. For example, a move of 0.2 over a
        // 0.02 step gives 10 units per second.
        this.velocity = delta / Time.deltaTime;
        lastPosition = transform.position;
    }
}
