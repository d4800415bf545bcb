// Stand-in for the engine's ParticleSystem. No particles exist: it keeps the emission settings written to it
// (the emission module is a view whose setters write through to the system) and counts what Emit was asked for.
using System;

namespace UnityEngine {
    public class ParticleSystem : Component {
        [SerializeField] bool emissionEnabled = true;
        [SerializeField] MinMaxCurve rateOverTime;
        [SerializeField] MinMaxCurve rateOverDistance;
        [field: SerializeField] public Vector3 startRotation3D { get; set; }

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
