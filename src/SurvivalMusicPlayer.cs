/*
 * Plays adaptive music by mixing loops cut from one long clip directly on the audio thread.
 * Initialize loads the clip through the addressable manager, copies its samples into a static
 * buffer, and reads the BPM and range markers from an XML file into loops. After Play,
 * OnAudioFilterRead advances its clocks by the DSP time that has passed and switches to
 * NextLoopIndex at the next eight-beat boundary. It mixes the current loop with the loop at
 * CrossfadeIndex using equal-power gains and fades in over about one second. GetLoopIndexForTime
 * maps a time to the loop that contains it.
 */
using System;
using System.Collections;
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;

public class SurvivalMusicPlayer : MonoBehaviour {
    [Header("Debug")]
    public Texture2D Square;

    [Header("Loops")]

    public int CurrentLoopIndex = 1;
    public int NextLoopIndex = 35;

    /// <summary>
    /// Index of the loop mixed in under the current one.
    /// </summary>
    public int CrossfadeIndex = 60;

    [Header("BPM")]
    public float BPM = 190f;

    [Header("Crossfade")]
    [Range(-1f, 1f)]
    public float Crossfade = 0.5f;

    private System.Collections.Generic.List<AudioLoop> loops;

    private int sampleRate;

    private int numBuffers;
    /// <summary>
    /// Static, so once filled it is shared by all instances and later Initialize calls skip the
    /// copy.
    /// </summary>
    private static float[] samples;
    /// <summary>
    /// time runs from the first mixed buffer and positions the crossfade loop. loopTime positions
    /// the current loop and restarts at each switch. beatTime counts within the eight-beat span.
    /// </summary>
    private double time = 0f;
    private double startTime = 0f;
    private double beatTime = 0f;
    private double loopTime = 0f;
    private double loopStart = 0f;
    /// <summary>
    /// -1 marks that no buffer has been mixed yet.
    /// </summary>
    private double lastDspTime = -1f;
    private float volume = 0f;

    private bool fadeIn = false;
    private int currentBufferStart = 0;
    private int currentBufferEnd = 1;

    public double BeatDuration {
        get {
            // Eight beats long: at 190 BPM this is 60 / 190 * 8, about 2.53 seconds.
            return 60d / BPM * 8d;
        }
    }

    private void OnAudioConfigurationChanged(bool deviceWasChanged) {
        // Re-read whenever the audio device changes, because every time-to-sample conversion uses
        // it.
        sampleRate = AudioSettings.outputSampleRate;
    }
    private void Advance() {
        CurrentLoopIndex = NextLoopIndex;
    }

    /// <summary>
    /// Runs on the audio thread and treats data as interleaved left/right pairs, stepping two
    /// values at a time.
    /// </summary>
    private void OnAudioFilterRead(float[] data, int channels) {

        // Until Play is called and every index is in range, nothing is written to data.
        if (!fadeIn || samples == null || loops == null || loops.Count == 0 || CurrentLoopIndex < 0 || CurrentLoopIndex >= loops.Count || CrossfadeIndex < 0 || CrossfadeIndex >= loops.Count) {
            return;
        }

        if (lastDspTime == -1f) {
            time = 0;
            lastDspTime = AudioSettings.dspTime;
        }

        double dt = AudioSettings.dspTime - lastDspTime;

        lastDspTime = AudioSettings.dspTime;
        // A callback with no DSP time passed returns early, leaving data unwritten.
        if (dt == 0f)
            return;

        time += dt;
        loopTime += dt;
        beatTime += dt;

        volume = Mathf.Clamp01(volume + (float)dt);

        AudioLoop loop = loops[CurrentLoopIndex];
        AudioLoop crossfade = loops[CrossfadeIndex];

        // Interleaved start index within the current loop; for example, loopTime 0.5 s at 48000 Hz
        // gives frame 24000, which is index 48000.
        int j = (int)Math.Floor(loopTime * sampleRate) * 2;

        for (int i = 0; i < data.Length; i += 2) {
            // Checks each frame for crossing the span end, so the switch lands on the exact frame.
            // After the subtraction, beatTime is about minus this frame's offset, so j + i is near
            // zero and the new loop starts at its beginning on this frame.
            if (beatTime + (i / 2d) / sampleRate >= BeatDuration) {
                beatTime -= BeatDuration;
                if (NextLoopIndex != CurrentLoopIndex) {
                    Advance();
                    loopTime = beatTime;
                    loop = loops[CurrentLoopIndex];
                    j = (int)Math.Floor(loopTime * sampleRate) * 2;
                }
            }

            // Wraps within the loop's own length and then offsets by its start in the shared
            // buffer; the final modulo keeps the index inside samples.
            int sampleIndex = (j + i) % (loop.Length * 2);
            int sampleI = loop.Start * 2 + sampleIndex;

            float sampleLeft = samples[sampleI % samples.Length];
            float sampleRight = samples[(sampleI + 1) % samples.Length];

            int crossfadeStart = (crossfade.Start * 2);
            // The crossfade loop is positioned by the overall clock, so it does not restart when
            // the current loop changes.
            int crossFadeI = (crossfadeStart + (i + (int)Math.Floor(time * sampleRate) * 2) % (crossfade.Length * 2));
            float crossfadeSampleLeft = samples[crossFadeI % samples.Length];
            float crossfadeSampleRight = samples[(crossFadeI + 1) % samples.Length];

            // Equal-power crossfade: Crossfade 0 gives both gains about 0.707, -1 plays only the
            // current loop, and 1 plays only the crossfade loop.
            float loopGain = Mathf.Clamp01(Mathf.Sqrt(0.5f * (1f - Crossfade))) * volume;
            float crossfadeGain = Mathf.Clamp01(Mathf.Sqrt(0.5f * (1f + Crossfade))) * volume;

            data[i] = (sampleLeft * loopGain) + crossfadeSampleLeft * crossfadeGain;
            data[i + 1] = (sampleRight * loopGain) + crossfadeSampleRight * crossfadeGain;
        }

        currentBufferStart = j / 2;
        currentBufferEnd = currentBufferStart + data.Length / 2;
    }

    public IEnumerator Initialize(TextAsset xml) {
        System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
        sw.Start();
        var loading = Singleton<AddressableManager>.Instance.SurvivalMusic.LoadAssetAsync();

        while (!loading.IsDone) {
            yield return null;
        }
        sw.Stop();
        Debug.Log($"Time to load music {sw.ElapsedMilliseconds}ms");

        AudioClip clip = loading.Result;
        sw.Reset();
        sw.Start();

        loops = new System.Collections.Generic.List<AudioLoop>();
        // Fetched only the first time; the array holds all channels interleaved.
        if (samples == null) {
            Debug.Log($"Getting samples {clip.samples * clip.channels}");
            samples = new float[clip.samples * clip.channels];
            clip.GetData(samples, 0);
        }
        sw.Stop();
        Debug.Log($"Time to load samples {sw.ElapsedMilliseconds}ms");
        XmlDocument xmlDoc = new XmlDocument();
        // With a null resolver, the parser does not fetch external resources.
        xmlDoc.XmlResolver = null;
        xmlDoc.Load(new System.IO.StringReader(xml.text));

        // Invariant culture makes decimal points parse the same under any locale.
        BPM = float.Parse(xmlDoc.SelectSingleNode("//float[@name='BPM']").Attributes["value"].Value, System.Globalization.CultureInfo.InvariantCulture);

        var markers = xmlDoc.SelectNodes("//obj[@class='MRangeMarkerEvent']");
        // Marker Start and Length are scaled into sample frames by (60 / BPM) * 100.
        float loopMultiplier = ((60f / BPM) * 100f);

        // Each marker becomes one loop in document order, so loop indexes follow marker order. At
        // 190 BPM the scale factor is about 31.58.
        foreach (XmlNode marker in markers) {
            var ID = int.Parse(marker.SelectSingleNode("int[@name='ID']").Attributes["value"].Value);
            int Start = Mathf.FloorToInt(float.Parse(marker.SelectSingleNode("float[@name='Start']").Attributes["value"].Value, System.Globalization.CultureInfo.InvariantCulture) * loopMultiplier);
            int Length = Mathf.FloorToInt(float.Parse(marker.SelectSingleNode("float[@name='Length']").Attributes["value"].Value, System.Globalization.CultureInfo.InvariantCulture) * loopMultiplier);
            int End = Start + Length;
            loops.Add(new AudioLoop { Start = Start, End = End, Length = Length, Channels = clip.channels });
        }

        // Removing the handler first keeps repeated Initialize calls from adding it twice; the
        // direct call sets the rate immediately.
        AudioSettings.OnAudioConfigurationChanged -= OnAudioConfigurationChanged;
        AudioSettings.OnAudioConfigurationChanged += OnAudioConfigurationChanged;
        OnAudioConfigurationChanged(false);

        startTime = AudioSettings.dspTime;
    }

    private float _debugTime;
    /// <summary>
    /// Maps a time to the loop that holds it, after shifting by the position inside the bar. When
    /// no loop matches, it returns the last loop.
    /// </summary>
    public int GetLoopIndexForTime(float time) {
        _debugTime = time;
        if (loops == null) {
            return 0;
        }
        // For example, at 48000 Hz and 190 BPM, time 3 s gives 144000 plus about 0.474 s of offset
        // (22737 samples), so about 166737 is looked up.
        double sampleIndex = time * sampleRate;
        double barOffset = (time % BeatDuration) * sampleRate;
        sampleIndex += barOffset;
        int index = loops.FindIndex(l => sampleIndex >= l.Start && sampleIndex < l.End);
        if (index < 0) {
            return loops.Count - 1;
        }
        return index;
    }

    public void Play() {
        // Only sets the flag; the audio callback then raises volume from 0 over about a second.
        fadeIn = true;
    }
}
