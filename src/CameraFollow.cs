/*
 * Each LateUpdate moves the camera rig toward a look-ahead point from Source toward Target, kept
 * inside Bounds and reached through a spring-like velocity. It also eases the distance and pitch
 * pivots toward their desired values. Teleport jumps straight to a position and clears the
 * velocity so no leftover motion carries over.
 */
using UnityEngine;

public class CameraFollow : Singleton<CameraFollow>
{
    public float Smooth = 5f;
    public float MaxDistance = 5f;

    public float DesiredCameraAngle = 30f;
    public float DesiredCameraDistance = 30f;

    public float Acceleration = 30f;
    public float Damp = 30f;

    public Camera Camera;
    public Transform Source;
    public Transform Target;

    public Collider Bounds;

    public Transform Rotation;
    public Transform Distance;

    public Vector3 Offset = Vector3.zero;

    private Vector3 velocity = Vector3.zero;

    private void LateUpdate()
    {
        // The goal is offset from Source toward Target, scaled by MaxDistance.
        Vector3 desiredPosition = Source.position + Vector3Utils.Cap(Target.position - Source.position, 1f) * MaxDistance;

        // ClosestPoint keeps the goal inside the Bounds collider; Offset is added afterwards, so
        // it can shift the goal past the bounds.
        Vector3 position = Bounds.ClosestPoint(desiredPosition) + Offset;

        var toPosition = position - transform.position;

        // Velocity accelerates toward the goal and is then damped; Damp is passed as 60 / Damp, so
        // the default 30 gives 2.
        velocity += toPosition * Acceleration * Time.deltaTime;
        velocity = PhysicsUtils.Damp(velocity, (60 / Damp), Time.deltaTime);

        transform.position += velocity * Time.deltaTime;

        Distance.localPosition = new Vector3(Distance.localPosition.x, Distance.localPosition.y, Mathf.Lerp(Distance.localPosition.z, -DesiredCameraDistance, Time.deltaTime * Smooth));
        Rotation.rotation = Quaternion.Slerp(Rotation.rotation, Quaternion.Euler(DesiredCameraAngle, 0f, 0f), Time.deltaTime * Smooth);
    }

    public void Teleport(Vector3 position) {
        transform.position = position;
        velocity = Vector3.zero;
        Rotation.rotation = Quaternion.Euler(DesiredCameraAngle, 0f, 0f);
    }
}
