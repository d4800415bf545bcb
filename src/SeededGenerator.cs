/*
 * Runs every enabled GenerationStep on this object, in component order, for one seed. It first
 * clears all steps found on the object and its children, then logs the elapsed time and marks the
 * result generated. The seed is kept so Regenerate can rebuild the same output.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class SeededGenerator : MonoBehaviour {
  public bool _GenerateOnChange = true;
  public int _CurrentSeed;
  [NonSerialized]
  public bool _Generated;

  public void Clear() {
    _Generated = false;
    foreach (GenerationStep step in GetComponentsInChildren<GenerationStep>()) {
      step.Clear();
    }
  }

  public void Generate(int seed) {
    _CurrentSeed = seed;

    Clear();

    var stopwatch = new Stopwatch();

    GenerationStep[] components = GetComponents<GenerationStep>();
    stopwatch.Start();
    foreach (GenerationStep generationStep in components) {
      if (generationStep.Enabled) {
        generationStep.Generate(seed);
      }
    }
    stopwatch.Stop();
    Debug.Log($"Seed {seed} generated in {stopwatch.ElapsedMilliseconds} ms");
    _Generated = true;
  }

  public void Regenerate() {
    Generate(_CurrentSeed);
  }

  public void Regenerate(GenerationStep changedStep) {
    Generate(_CurrentSeed);
  }
}
