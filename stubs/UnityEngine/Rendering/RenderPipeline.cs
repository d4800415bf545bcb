// Stand-in for Unity's render pipeline types (UnityEngine.Rendering and the URP,
// UnityEngine.Rendering.Universal): keywords, index formats, shadow modes, volume profiles whose
// parameters keep their values (a clamped parameter clamps), and renderer features that keep their
// active flag. No post-processing or render pass runs.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }

    /// <summary>
    /// Unity also defines Off = 0, which this stub leaves out, so a default or zero value here has
    /// no named member.
    /// </summary>
    public enum ShadowCastingMode { On = 1, TwoSided = 2, ShadowsOnly = 3 }

    public readonly struct GlobalKeyword
    {
        GlobalKeyword(string name)
        {
            this.name = name;
        }

        public string name { get; }

        public static GlobalKeyword Create(string name) => new GlobalKeyword(name);
    }

    [Serializable]
    public class VolumeParameter<T>
    {
        protected T m_Value;

        public VolumeParameter(T value, bool overrideState = false)
        {
            m_Value = value;
            this.overrideState = overrideState;
        }

        public bool overrideState { get; set; }

        public virtual T value { get => m_Value; set => m_Value = value; }

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
    }

    [Serializable]
    public class ClampedFloatParameter : VolumeParameter<float>
    {
        public float min;
        public float max;

        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState)
        {
            this.min = min;
            this.max = max;
        }

        public override float value { get => m_Value; set => m_Value = Math.Clamp(value, min, max); }
    }

    public class VolumeComponent : ScriptableObject { }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class ChromaticAberration : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }

    public abstract class ScriptableRendererFeature : ScriptableObject
    {
        public bool isActive { get; private set; } = true;

        public void SetActive(bool active) => isActive = active;

        public abstract void Create();
    }
}
