// Stand-in for the VFX Graph's VisualEffect and VFXEventAttribute. Nothing is simulated or drawn. A VisualEffect
// keeps the exposed property values set on it: a property "exists" (Has* is true) once a value was set, so the
// host declares what the effect asset would expose by setting its default. It remembers the events sent to it
// (the last one with its attribute, and a count per name); Play and Stop send "OnPlay" and "OnStop" as the engine
// does. A VFXEventAttribute keeps the values set on it by name.
using System.Collections.Generic;

namespace UnityEngine.VFX {
    public class VisualEffect : Behaviour {
        readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        readonly Dictionary<string, int> eventCounts = new Dictionary<string, int>();

        public string LastEvent { get; private set; }
        public VFXEventAttribute LastEventAttribute { get; private set; }

        public int EventCount(string eventName) => eventCounts.TryGetValue(eventName, out int count) ? count : 0;

        public VFXEventAttribute CreateVFXEventAttribute() => new VFXEventAttribute();

        public void SendEvent(string eventName) => SendEvent(eventName, null);

        public void SendEvent(string eventName, VFXEventAttribute eventAttribute) {
            LastEvent = eventName;
            LastEventAttribute = eventAttribute;
            eventCounts[eventName] = EventCount(eventName) + 1;
        }

        public void Play() => SendEvent("OnPlay");

        public void Stop() => SendEvent("OnStop");

        public bool HasInt(int nameID) => ints.ContainsKey(nameID);

        public void SetInt(int nameID, int i) => ints[nameID] = i;

        public int GetInt(int nameID) => ints.TryGetValue(nameID, out int i) ? i : 0;

        public bool HasTexture(int nameID) => textures.ContainsKey(nameID);

        public void SetTexture(int nameID, Texture t) => textures[nameID] = t;

        public Texture GetTexture(int nameID) => textures.TryGetValue(nameID, out Texture t) ? t : null;
    }

    public class VFXEventAttribute {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal VFXEventAttribute() {
        }

        public void SetFloat(string name, float f) => values[name] = f;

        public void SetVector3(string name, Vector3 v) => values[name] = v;

        public void SetVector4(string name, Vector4 v) => values[name] = v;

        public float GetFloat(string name) => values.TryGetValue(name, out object v) && v is float f ? f : 0f;

        public Vector3 GetVector3(string name) => values.TryGetValue(name, out object v) && v is Vector3 f ? f : default;
    }
}
