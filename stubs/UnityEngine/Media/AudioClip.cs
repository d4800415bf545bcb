// Stand-in for the engine's AudioClip and AudioSettings. A clip is made by AudioClip.Create and keeps its
// interleaved sample data (silent until SetData); its length follows from samples and frequency. AudioSettings
// gives the audio clock (the simulated unscaled time) and a fixed 48000 Hz output rate; no device ever changes, so
// OnAudioConfigurationChanged is only kept for its subscribers.
using System;

namespace UnityEngine {
    public sealed class AudioClip : Object {
        float[] data;

        AudioClip() {
        }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
            return new AudioClip {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                data = new float[lengthSamples * channels],
            };
        }

        public bool GetData(float[] data, int offsetSamples) {
            int start = offsetSamples * channels;
            Array.Copy(this.data, start, data, 0, Math.Min(data.Length, this.data.Length - start));
            return true;
        }

        public bool SetData(float[] data, int offsetSamples) {
            int start = offsetSamples * channels;
            Array.Copy(data, 0, this.data, start, Math.Min(data.Length, this.data.Length - start));
            return true;
        }
    }

    public sealed class AudioSettings {
        public delegate void AudioConfigurationChangeHandler(bool deviceWasChanged);

#pragma warning disable CS0414
        public static event AudioConfigurationChangeHandler OnAudioConfigurationChanged;
#pragma warning restore CS0414

        static AudioSettings() {
            Host.Resetting += () => OnAudioConfigurationChanged = null;
        }

        public static double dspTime => Time.unscaledTime;

        public static int outputSampleRate => 48000;
    }
}
