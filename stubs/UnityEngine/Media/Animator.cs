// Stand-in for the engine's Animator and AnimationClip. Nothing animates: an Animator keeps the bool and trigger
// parameters it is given (triggers stay set until Rebind, as no controller consumes them) and the name of the state
// it was last told to play, and calls the host's Controller when a bool is set; an AnimationClip only holds the
// length that the host gives it.
using System.Collections.Generic;

namespace UnityEngine {
    public class Animator : Behaviour {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        /// <summary>The state last passed to Play (null until then and after Rebind).</summary>
        public string CurrentState { get; private set; }

        /// <summary>What the object's controller does when a bool is set: the host gives it where a job needs it.</summary>
        public System.Action<string, bool> Controller { get; set; }

        public void SetBool(string name, bool value) {
            bools[name] = value;
            Controller?.Invoke(name, value);
        }

        public bool GetBool(string name) => bools.TryGetValue(name, out var value) && value;

        public void SetTrigger(string name) => bools[name] = true;

        public void Play(string stateName) => CurrentState = stateName;

        public void Play(string stateName, int layer, float normalizedTime) => CurrentState = stateName;

        public void Rebind() {
            bools.Clear();
            CurrentState = null;
        }
    }

    public class AnimationClip : Object {
        public float length { get; set; }
    }
}
