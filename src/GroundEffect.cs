/*
 * Circle effect on the ground that registers with GroundEffectManager while enabled and exposes
 * its data through ICustomVFXBindable. Radius is in local units, and VFXRadius scales it by the
 * transform's lossy X scale. At scale 2, a Radius of 1 reports 2, and setting VFXRadius to 3
 * stores 1.5.
 */
using UnityEngine;

public class GroundEffect : MonoBehaviour, ICustomVFXBindable
{
    public Vector3 Position { get { return t.position; } set { t.position = value; } }
    public bool Enabled { get; set; } = true;
    public Vector3 Velocity { get; set; } = Vector3.zero;
    public Vector3 Direction { get; set; } = Vector3.right;
    public Color Color = ColorUtils.Pink;
    public float Radius = 1f;

    public Color VFXColor { get { return this.Color; } set { this.Color = value; } }
    public float VFXRadius { get { return Radius * t.lossyScale.x; } set { this.Radius = value / t.lossyScale.x; } }

    private Transform t;

    private void OnEnable()
    {
        t = transform;
        Singleton<GroundEffectManager>.Instance.Add(this);
    }

    private void OnDisable()
    {
        Singleton<GroundEffectManager>.Instance?.Remove(this);
    }

    /// <summary>
    /// Draws a 16-segment circle of VFXRadius in the XZ plane around the position. t is set here
    /// because OnEnable may not have run in the editor.
    /// </summary>
    private void OnDrawGizmos()
    {
        t = transform;
        int numSegments = 16;
        Vector3 lastPos = Vector3.right * VFXRadius;
        Gizmos.color = Color;
        Gizmos.matrix = Matrix4x4.Translate(transform.position);
        for (int i = 1; i < numSegments + 1; i++)
        {
            float theta = (float)i / numSegments * Mathf.PI * 2f;
            Vector3 pos = new Vector3(Mathf.Cos(theta) * VFXRadius, 0f, Mathf.Sin(theta) * VFXRadius);
            Gizmos.DrawLine(lastPos, pos);
            lastPos = pos;
        }
    }
}
