// Stand-in for the Unity engine: Camera and Light. A camera projects between world and screen with its
// transform, vertical field of view and the Screen size (a perspective camera filling the screen);
// Camera.main is the first enabled camera tagged "MainCamera", else the first enabled one. A light
// keeps its shadow mode. Nothing is rendered.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        const float NearClipPlane = 0.3f;

        public float fieldOfView { get; set; } = 60f;

        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera c in Host.AllComponents<Camera>())
                {
                    if (!c.isActiveAndEnabled) continue;
                    if (c.gameObject.tag == "MainCamera") return c;
                    first ??= c;
                }
                return first;
            }
        }

        float TanHalfFov => MathF.Tan(fieldOfView * 0.5f * MathF.PI / 180f);

        static float Aspect => Screen.width / (float)Screen.height;

        /// <summary>Screen pixels from the bottom left; z is the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 d = position - t.position;
            float x = Vector3.Dot(d, t.right), y = Vector3.Dot(d, t.up), z = Vector3.Dot(d, t.forward);
            float ndcX = x / (z * TanHalfFov * Aspect), ndcY = y / (z * TanHalfFov);
            return new Vector3((ndcX + 1f) * 0.5f * Screen.width, (ndcY + 1f) * 0.5f * Screen.height, z);
        }

        /// <summary>The ray from the near plane through the given screen pixel.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Transform t = transform;
            float ndcX = position.x / Screen.width * 2f - 1f, ndcY = position.y / Screen.height * 2f - 1f;
            Vector3 through = t.forward + t.right * (ndcX * TanHalfFov * Aspect) + t.up * (ndcY * TanHalfFov);
            return new Ray(t.position + through * NearClipPlane, through.normalized);
        }
    }

    public enum LightShadows { None = 0, Soft = 2 }

    public class Light : Behaviour
    {
        public LightShadows shadows { get; set; } = LightShadows.None;
    }
}
