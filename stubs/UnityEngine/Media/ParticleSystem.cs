// Stand-in for the engine's ParticleSystem. No particles exist: it keeps the emission settings written to it
// (the emission and main modules are views whose setters write through to the system) and counts what Emit was asked
// for. It plays from when it is enabled; one that does not loop stops after main.duration (scaled time) and then does
// its stop action: Disable and Destroy act on its GameObject, Callback sends OnParticleSystemStopped to it.
using System;

namespace UnityEngine {
    public enum ParticleSystemStopAction { None, Disable, Destroy, Callback }

    public class ParticleSystem : Component {
        [SerializeField] float duration = 5f;
        [SerializeField] bool loop = true;
        [SerializeField] ParticleSystemStopAction stopAction;
        [SerializeField] bool emissionEnabled = true;
        [SerializeField] MinMaxCurve rateOverTime;
        [SerializeField] MinMaxCurve rateOverDistance;
        [field: SerializeField] public Vector3 startRotation3D { get; set; }
        float age;
        bool stopped;

        void OnEnable() {
            age = 0f;
            stopped = false;
        }

        void Update() {
            age += Time.deltaTime;
            if (stopped || loop || age < duration) return;
            stopped = true;
            if (stopAction == ParticleSystemStopAction.Disable) gameObject.SetActive(false);
            else if (stopAction == ParticleSystemStopAction.Destroy) Object.Destroy(gameObject);
            else if (stopAction == ParticleSystemStopAction.Callback) Host.SendMessage(gameObject, "OnParticleSystemStopped");
        }

        public MainModule main => new MainModule(this);

        public struct MainModule {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) {
                this.system = system;
            }

            public float duration {
                get => system.duration;
                set => system.duration = value;
            }

            public bool loop {
                get => system.loop;
                set => system.loop = value;
            }

            public ParticleSystemStopAction stopAction {
                get => system.stopAction;
                set => system.stopAction = value;
            }
        }

        /// <summary>Particles asked for through Emit so far.</summary>
        public int EmittedCount { get; private set; }

        public void Emit(int count) => EmittedCount += count;

        public bool enableEmission {
            get => emissionEnabled;
            set => emissionEnabled = value;
        }

        public EmissionModule emission => new EmissionModule(this);

        public struct EmissionModule {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) {
                this.system = system;
            }

            public MinMaxCurve rateOverTime {
                get => system.rateOverTime;
                set => system.rateOverTime = value;
            }

            public MinMaxCurve rateOverDistance {
                get => system.rateOverDistance;
                set => system.rateOverDistance = value;
            }
        }

        [Serializable]
        public struct MinMaxCurve {
            public float constant;

            public MinMaxCurve(float constant) {
                this.constant = constant;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
    }
}
