// Stand-in for the engine's Animator, RuntimeAnimatorController, AnimationClip and AnimationEvent. Nothing animates:
// an Animator keeps the bool and trigger parameters it is given (triggers stay set until Rebind, as no controller
// consumes them) and the name of the state it was last told to play, and calls the host's Controller when a bool is
// set; an AnimationClip only holds the length and the events that the host gives it. When Play names a clip of the
// animator's controller, the clip runs on the scaled clock while the animator is active and enabled, and each of its
// events is sent to the object's scripts as its time passes (checked at each frame end); another Play, Rebind or
// deactivation stops it. No blending, layers or looping.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public class Animator : Behaviour {
        static readonly List<Animator> playing = new List<Animator>();

        static Animator() {
            Host.FrameEnded += FrameEnded;
            Host.Resetting += playing.Clear;
        }

        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        AnimationClip clip;
        float clipTime;

        [field: SerializeField] public RuntimeAnimatorController runtimeAnimatorController { get; set; }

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

        public void Play(string stateName) => Play(stateName, 0, 0);

        public void Play(string stateName, int layer, float normalizedTime) {
            CurrentState = stateName;
            playing.Remove(this);
            clip = runtimeAnimatorController?.animationClips.FirstOrDefault(c => c.name == stateName);
            if (clip != null && isActiveAndEnabled) {
                clipTime = normalizedTime * clip.length;
                playing.Add(this);
            }
        }

        public void Rebind() {
            bools.Clear();
            CurrentState = null;
            playing.Remove(this);
        }

        static void FrameEnded() {
            foreach (Animator animator in playing.ToArray()) {
                if (animator == null || !animator.isActiveAndEnabled) {
                    playing.Remove(animator);
                    continue;
                }
                float from = animator.clipTime;
                animator.clipTime += Time.deltaTime;
                if (animator.clipTime >= animator.clip.length) {
                    playing.Remove(animator);
                }
                foreach (AnimationEvent e in animator.clip.events) {
                    if (e.time > from && e.time <= animator.clipTime) {
                        Host.SendMessage(animator.gameObject, e.functionName);
                    }
                }
            }
        }
    }

    public class RuntimeAnimatorController : Object {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public class AnimationClip : Object {
        public float length { get; set; }
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
    }

    public class AnimationEvent {
        public string functionName { get; set; }
        public float time { get; set; }
    }
}
