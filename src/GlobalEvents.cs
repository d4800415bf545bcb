/*
 * Central event hub for encounters, waves and levels: each On method raises its matching event and
 * does nothing when no one has subscribed. Wave events pass the current wave together with the
 * whole wave list, so listeners can place it within the encounter.
 */
using System;
using System.Collections.Generic;

public class GlobalEvents : Singleton<GlobalEvents>
{
    public event Action<List<WaveData>> EncounterStarted;
    public event Action<WaveData, List<WaveData>> WaveStarted;
    public event Action<WaveData, List<WaveData>> WaveEnded;
    public event Action<List<WaveData>> EncounterEnded;
    public event Action<Level> LevelEntered;
    public event Action<Level> LevelExited;

    public void OnEncounterStarted(List<WaveData> waves)
    {
        EncounterStarted?.Invoke(waves);
    }

    public void OnWaveStarted(WaveData waveData, List<WaveData> waves)
    {
        WaveStarted?.Invoke(waveData, waves);
    }

    public void OnWaveEnded(WaveData waveData, List<WaveData> waves)
    {
        WaveEnded?.Invoke(waveData, waves);
    }

    public void OnEncounterEnded(List<WaveData> waves)
    {
        EncounterEnded?.Invoke(waves);
    }

    public void OnLevelEntered(Level level)
    {
        LevelEntered?.Invoke(level);
    }

    public void OnLevelExited(Level level)
    {
        LevelExited?.Invoke(level);
    }
}
