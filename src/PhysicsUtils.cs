using UnityEngine;

public static class PhysicsUtils
{
    /// <summary>
    /// Frame-rate independent decay: a larger rate damps harder, and one second at rate r keeps
    /// e^-r of v.
    /// </summary>
    public static Vector3 Damp(Vector3 v, float rate, float dt)
    {
        return v * Mathf.Exp(-rate * dt);
    }
}
