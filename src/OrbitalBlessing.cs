/*
 * Keeps up to MaxCount orbitals alive around the player, spawning one at a time. While the
 * blessing is equipped, Update drops destroyed orbitals from its own list and restarts the spawn
 * timer whenever any were lost. It spawns a new orbital when the list is below the cap and
 * SpawnInterval has passed. Each spawn is also added to the player's Orbitals list and tagged with
 * this blessing as its damage parent. Remove decrements the player's orbital counter and despawns
 * the orbitals still alive.
 */
using System;
using System.Collections.Generic;
using Extensions;
using UnityEngine;

public class OrbitalBlessing : Blessing
{
    /// <summary>
    /// Holds only the orbitals this blessing spawned, apart from the player's Orbitals list.
    /// </summary>
    private List<Orbital> theseOrbitals = new List<Orbital>();

    public LevelStat<int> MaxCount;

    public float Speed = 150f;

    public SecondsStat SpawnInterval;

    public Orbital OrbitalPrefab;

    /// <summary>
    /// Far in the past so the first orbital spawns at once.
    /// </summary>
    private float lastSpawn = -999f;

    public override int Level
    {
        get
        {
            return MaxCount.Level;
        }
        protected set
        {
            MaxCount.Level = value;
            // Both stats level together, while the getter reads only MaxCount.
            SpawnInterval.Level = value;
        }
    }

    public override int MaxLevel => MaxCount.MaxLevel;

    public override void Apply(Player player, bool first)
    {
        base.Apply(player, first);
        if (first)
        {
            // Incremented once, on the first apply, and decremented in Remove.
            player.HasOrbitals++;
        }
    }

    public override void Remove(Player player)
    {
        base.Remove(player);
        player.HasOrbitals--;
        // Destroyed entries are dropped first so DoDespawn is only called on live orbitals.
        theseOrbitals.RemoveAll((Orbital o) => o == null);
        foreach (Orbital orbital in theseOrbitals)
        {
            orbital.DoDespawn();
        }
    }

    private void Update()
    {
        if (!IsEquipped)
        {
            return;
        }
        // Losing an orbital delays its replacement by a full interval.
        if (theseOrbitals.RemoveAll((Orbital o) => o == null) > 0)
        {
            lastSpawn = Time.time;
        }
        if (theseOrbitals.Count < MaxCount.Value && TimeUtils.Since(lastSpawn) >= SpawnInterval.Value)
        {
            Orbital orbital = UnityEngine.Object.Instantiate(OrbitalPrefab, base.transform.position, OrbitalPrefab.transform.rotation);
            this.Player.Orbitals.Add(orbital);
            theseOrbitals.Add(orbital);
            orbital.DamageParent = this;
            lastSpawn = Time.time;
        }
    }

    public override List<StatInfo> GetSpellStatInfos()
    {
        List<StatInfo> list = new List<StatInfo>();
        list.Add(SpellStats.GetStatInfo("statinfo_blessing_orbitals_interval", SpawnInterval));
        list.Add(SpellStats.GetStatInfo("statinfo_blessing_orbitals_count", MaxCount));
        return list;
    }
}
