// Stand-in for UnityEngine.Bounds and Ray (engine value types): an axis-aligned box by centre and
// extents, and a ray whose direction is normalized on construction. Only the members the game and the
// physics stand-in use.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds
    {
        Vector3 m_Center;
        Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size) {
            m_Center = center;
            m_Extents = size * 0.5f;
        }

        public Vector3 center => m_Center;
    }

    public struct Ray
    {
        Vector3 m_Origin;
        Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction) {
            m_Origin = origin;
            m_Direction = direction.normalized;
        }

        public Vector3 origin => m_Origin;
        public Vector3 direction => m_Direction;
    }
}
