// Stand-in for UnityEngine.AnimationCurve and Keyframe (engine types): keys sorted by time, Evaluate
// interpolates with cubic Hermite segments from the key tangents (an infinite tangent holds the value)
// and clamps outside the first and last key. No weighted tangents or wrap modes.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent) {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] m_Keys;

        public AnimationCurve() : this(new Keyframe[0]) { }

        public AnimationCurve(params Keyframe[] keys) {
            this.keys = keys;
        }

        public Keyframe[] keys {
            get => m_Keys == null ? new Keyframe[0] : (Keyframe[])m_Keys.Clone();
            set {
                m_Keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) {
            float slope = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

        public float Evaluate(float time) {
            Keyframe[] k = m_Keys;
            if (k == null || k.Length == 0) return 0f;
            if (time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
            int i = 0;
            while (time > k[i + 1].time) i++;
            Keyframe a = k[i], b = k[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * a.outTangent * dt
                 + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * b.inTangent * dt;
        }
    }
}
