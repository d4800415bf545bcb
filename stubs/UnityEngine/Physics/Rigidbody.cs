// Stand-in for the engine's Rigidbody: velocity, forces (mass 1), drag, gravity and kinematic flag, integrated by the
// physics stand-in in fixed steps (see Physics.cs). Torque spins the transform; forces at a position add no torque.
// No mass, inertia, constraints, interpolation or sleeping.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public class Rigidbody : Component
    {
        public float drag;
        public bool useGravity = true;
        public bool isKinematic;

        Vector3 pending, angular;

        static Rigidbody() => Physics.Touch();

        public Vector3 velocity { get; set; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) {
            if (!isKinematic) pending += Change(force, mode);
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) => AddForce(force, mode);

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) {
            if (!isKinematic) angular += Change(torque, mode);
        }

        public void MovePosition(Vector3 position) => transform.position = position;

        static Vector3 Change(Vector3 v, ForceMode mode) =>
            mode == ForceMode.Force || mode == ForceMode.Acceleration ? v * Time.fixedDeltaTime : v;

        internal void Integrate(float dt) {
            var v = velocity + pending;
            if (useGravity) v += Physics.gravity * dt;
            velocity = v * MathF.Max(0, 1 - drag * dt);
            pending = Vector3.zero;
            transform.position += velocity * dt;
            angular *= MathF.Max(0, 1 - 0.05f * dt);
            float w = angular.magnitude;
            if (w > 1e-4f) transform.rotation = Quaternion.AngleAxis(w * dt * 57.29578f, angular / w) * transform.rotation;
        }
    }
}
