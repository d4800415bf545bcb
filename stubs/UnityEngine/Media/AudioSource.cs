// Stand-in for the engine's AudioSource. Nothing is heard. A playing source advances its play position with the
// audio clock (AudioSettings.dspTime, the simulated unscaled time) times its pitch, checked at each frame end, and
// stops at the clip's end unless it loops; Play() without a clip plays until Stop(), like a source fed by a filter.
// A source that has a clip when it is enabled plays it (the engine's Play On Awake, on by default). Deactivating or
// disabling the source stops it. While a source plays, each frame end sends
// OnAudioFilterRead(float[] data, int channels) to its GameObject with a silent stereo buffer holding that frame's
// samples. No mixing, spatialisation or mixer routing.
using System.Collections.Generic;

namespace UnityEngine {
    public class AudioSource : Behaviour {
        static readonly List<AudioSource> playingSources = new List<AudioSource>();
        static long lastSample;

        static AudioSource() {
            Host.FrameEnded += FrameEnded;
            Host.Resetting += () => {
                playingSources.Clear();
                lastSample = 0;
            };
        }

        [field: SerializeField] public AudioClip clip { get; set; }
        [field: SerializeField] public float volume { get; set; } = 1;
        [field: SerializeField] public float pitch { get; set; } = 1;
        [field: SerializeField] public bool loop { get; set; }

        bool playing;
        double position;
        double lastDspTime;

        public bool isPlaying => playing && isActiveAndEnabled;

        void OnEnable() {
            if (clip != null) Play();
        }

        public void Play() {
            if (!isActiveAndEnabled) {
                return;
            }
            position = 0;
            lastDspTime = AudioSettings.dspTime;
            if (!playing) {
                playing = true;
                playingSources.Add(this);
            }
        }

        public void Stop() {
            if (playing) {
                playing = false;
                playingSources.Remove(this);
            }
        }

        static void FrameEnded() {
            double now = AudioSettings.dspTime;
            long sample = (long)(now * AudioSettings.outputSampleRate);
            int frames = (int)(sample - lastSample);
            lastSample = sample;

            foreach (AudioSource source in playingSources.ToArray()) {
                if (!source.playing) {
                    continue;
                }
                if (source == null || !source.isActiveAndEnabled) {
                    source.Stop();
                    continue;
                }

                if (frames > 0) {
                    Host.SendMessage(source.gameObject, "OnAudioFilterRead", new float[frames * 2], 2);
                }

                source.position += (now - source.lastDspTime) * source.pitch;
                source.lastDspTime = now;
                AudioClip clip = source.clip;
                if (clip != null && source.playing && source.position >= clip.length) {
                    if (source.loop && clip.length > 0) {
                        source.position %= clip.length;
                    }
                    else {
                        source.Stop();
                    }
                }
            }
        }
    }
}
