/*
 * Records the last HistoryCount frame times and fixed-step times and, when an FPS setting is on,
 * draws average, FPS and peak labels for each, with bar graphs when graphs are enabled. Update and
 * FixedUpdate feed two rolling lists, and OnGUI draws the frame graph at the top and the
 * fixed-step graph below it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.VirtualTexturing;

public class PerformanceMonitor : MonoBehaviour
{
    public Texture Texture;

    public int HistoryCount = 100;

    private bool show => Settings.Instance.ShowFPS.Value || Settings.Instance.ShowFPSGraphs.Value;
    private bool showGraphs => Settings.Instance.ShowFPSGraphs.Value;

    private void Start()
    {
        frametimes = new List<double>();
        fixedframetimes = new List<double>();
    }

    private List<double> frametimes;
    private List<double> fixedframetimes;
    private void Update()
    {
        var frametime = Time.unscaledDeltaTime;
        frametimes.Add(frametime);

        if (frametimes.Count > HistoryCount)
        {
            // Drops the oldest sample so the list holds at most HistoryCount entries.
            frametimes.RemoveAt(0);
        }
    }

    private void FixedUpdate()
    {
        var frametime = Time.fixedUnscaledDeltaTime;
        fixedframetimes.Add(frametime);

        if (fixedframetimes.Count > HistoryCount)
        {
            fixedframetimes.RemoveAt(0);
        }
    }


    public int Width = 512;
    public int Height = 128;

    private float currentMax = 1f;
    private float currentFixedMax = 1f;
    private void OnGUI()
    {
        if (!show)
        {
            return;
        }

        if (frametimes.Count > 0)
        {
            var max = (float)frametimes.Max(d => d);
            // Eases the graph scale toward the current peak: at 60 fps t is about 0.25, so each
            // OnGUI call covers about a quarter of the gap.
            currentMax = Mathf.Lerp(currentMax, max, Time.unscaledDeltaTime * 15f);
            DrawFrameTimes(frametimes, 0, currentMax);
        }

        if (fixedframetimes.Count > 0)
        {
            var fixedmax = (float)fixedframetimes.Max(d => d);
            currentFixedMax = Mathf.Lerp(currentFixedMax, fixedmax, Time.unscaledDeltaTime * 15f);
            // The second graph sits Height + 20 pixels lower, 148 with the defaults.
            DrawFrameTimes(fixedframetimes, Height + 20, currentFixedMax);
        }
    }

    private void DrawFrameTimes(List<double> frametimes, float offsetY, float max)
    {
        GUI.color = Color.black;
        
        var left = 0f;

        var average = (float)frametimes.Average(d => d);

        if (showGraphs)
        {
            // With graphs shown, the labels move to the right of the graph.
            left = Width;
            GUI.DrawTexture(new Rect(10f, 10f + offsetY, Width + 20, Height + 20), Texture);

            // Integer division, so 512 / 100 gives 5-pixel bars.
            var barWidth = Width / HistoryCount;

            for (int i = 0; i < frametimes.Count; i++)
            {
                var frametime = (float)frametimes[i];
                // Bars are scaled to the smoothed peak and grow upward from a baseline at Height +
                // 10.
                var barHeight = (Height * frametime / max);
                var barX = (i / (float)frametimes.Count) * Width + 10f;
                var barY = (Height + 10 - barHeight);

                // Red marks frames more than 10% slower than the average.
                GUI.color = frametime > average * 1.1f ? Color.red : Color.yellow;
                GUI.DrawTexture(new Rect(barX, barY + offsetY, barWidth, barHeight), Texture);
            }
        }
        GUI.color = Color.yellow;
        GUI.Label(new Rect(40f + left, 10f + offsetY, 100f, 50f), $"{Mathf.RoundToInt(average * 1000f)} ms avg");
        // An average of 0.016 s shows as 16 ms and 62.5 fps.
        GUI.Label(new Rect(40f + left, 25f + offsetY, 100f, 50f), $"{Mathf.Round((1f / average) * 10f) / 10f} fps avg");
        GUI.Label(new Rect(40f + left, 40f + offsetY, 100f, 50f), $"{Mathf.RoundToInt(max * 1000f)} ms max");

    }
}
