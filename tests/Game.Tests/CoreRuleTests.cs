/*
 * Checks the game's small rule types on their own, without building a scene: seeded XRandom draws
 * and picks, ordered modifier stacks on stats, a capped integer and the object pool. Each test
 * makes its own objects, so none share state. Probe and ProbePool give the pool a component that
 * counts its lifecycle calls and records whether it was still inactive when spawned.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class CoreRuleTests : WorldTest
{
    [Fact]
    public void ASeedRepeatsItsDraws()
    {
        var a = new XRandom(42);
        var b = new XRandom(42);
        var c = new XRandom(43);
        float[] first = Enumerable.Range(0, 20).Select(_ => a.Float()).ToArray();
        Assert.Equal(first, Enumerable.Range(0, 20).Select(_ => b.Float()).ToArray());
        Assert.NotEqual(first, Enumerable.Range(0, 20).Select(_ => c.Float()).ToArray());
        // All 200 draws of Range(0, 16) fall in 0 to 15, so the upper bound is exclusive.
        Assert.All(Enumerable.Range(0, 200).Select(_ => a.Range(0, 16)), v => Assert.InRange(v, 0, 15));
    }

    [Fact]
    public void ItemFallsBackWhenNothingPassesTheFilter()
    {
        var random = new XRandom(1);
        var items = new List<string> { "a", "b", "c" };
        // Item returns the fallback for an empty list or when no item passes the filter. The
        // overload without a fallback returns null instead.
        Assert.Equal("none", random.Item(new List<string>(), "none"));
        Assert.Equal("none", random.Item(items, "none", s => s == "z"));
        Assert.Equal("b", random.Item(items, "none", s => s == "b"));
        Assert.Null(random.Item(items, s => s == "z"));
    }

    [Fact]
    public void ItemTakeDrawsDistinctItems()
    {
        var random = new XRandom(7);
        int[] items = Enumerable.Range(0, 10).ToArray();
        List<int> five = random.ItemTake(items, 5);
        Assert.Equal(5, five.Distinct().Count());
        // Asking for 20 of 10 gives just the 10 distinct items. With the even filter, 8 are asked
        // for but only 5 exist, so 5 come back.
        Assert.Equal(10, random.ItemTake(items, 20).Distinct().Count());
        List<int> even = random.ItemTake(items, 8, i => i % 2 == 0);
        Assert.Equal(5, even.Count);
        Assert.All(even, i => Assert.Equal(0, i % 2));
    }

    [Fact]
    public void StackStatModifiersFoldInOrder()
    {
        var stat = new StackStat<float> { BaseValue = 10 };
        int raised = 0;
        stat.Modified += _ => raised++;
        var add = new AddFloatModifier { Value = 5 };
        var multiply = new MultiplyFloatModifier { Value = 2 };
        stat.AddModifier(add);
        stat.AddModifier(multiply);
        // Modifiers fold in the order they were added: (10 + 5) × 2 = 30. Re-adding puts the add
        // last, giving 10 × 2 + 5 = 25, and without the multiply it is 10 + 5 = 15. Five Modified
        // events match the five add and remove calls.
        Assert.Equal(30, stat.Value);
        stat.RemoveModifier(add);
        stat.AddModifier(add);
        Assert.Equal(25, stat.Value);
        stat.RemoveModifier(multiply);
        Assert.Equal(15, stat.Value);
        Assert.Equal(5, raised);
    }

    [Fact]
    public void LevelStatLevelMovesTheValueAndClamps()
    {
        // Values are indexed by Level, so MaxLevel is the last index, 2, and level 0 reads 1.
        var stat = new LevelStat<float> { Values = new[] { 1f, 2f, 4f } };
        Assert.Equal(2, stat.MaxLevel);
        Assert.Equal(1, stat.Value);
        stat.Level = 1;
        Assert.Equal(2, stat.Value);
        stat.AddModifier(new MultiplyFloatModifier { Value = 3 });
        Assert.Equal(6, stat.Value);
        // Level 5 clamps to 2, giving 4 × 3 = 12. Formatting a level past the end shows that same
        // clamped, modified value.
        stat.Level = 5;
        Assert.Equal(2, stat.Level);
        Assert.Equal(12, stat.Value);
        Assert.Equal(stat.FormatValue(12), stat.FormatLevelValue(stat.Level + 1));
    }

    [Fact]
    public void ModifiableIntCapsButReportsTheRawDelta()
    {
        var money = new ModifiableInt { MaxValue = 100 };
        money.Set(90);
        int applied = 0, raw = 0;
        money.Modified += (_, d) => applied = d;
        money.ModifiedNotBounded += (_, d) => raw = d;
        // From 90, adding 20 caps at 100: Modified reports the applied 10, and ModifiedNotBounded
        // reports the raw 20.
        money.Modify(20);
        Assert.Equal(100, money.Amount);
        Assert.Equal(10, applied);
        Assert.Equal(20, raw);
        // Going below zero stops at 0. With HasMax off, the cap of 100 no longer applies.
        money.Modify(-150);
        Assert.Equal(0, money.Amount);
        money.HasMax = false;
        money.Modify(500);
        Assert.Equal(500, money.Amount);
    }

    /// <summary>
    /// Counts each lifecycle call from the pool, and at Spawn records whether the object was
    /// already active.
    /// </summary>
    public class Probe : MonoBehaviour, IPoolObject<Probe>
    {
        public ObjectPool<Probe> Pool { get; set; }
        public bool ActiveAtSpawn;
        public int Spawns, Despawns, Initializes;
        public void Spawn() { Spawns++; ActiveAtSpawn = gameObject.activeSelf; }
        public void Despawn() => Despawns++;
        public void Initialize() => Initializes++;
    }

    /// <summary>
    /// Gives the generic pool a concrete type to add as a component.
    /// </summary>
    public class ProbePool : ObjectPool<Probe> { }

    [Fact]
    public void APoolReusesItsInstancesAndSpawnsThemBeforeActivation()
    {
        GameObject prefab = Host.Prefab("Probe");
        prefab.AddComponent<Probe>();
        GameObject poolObject = new GameObject("Pool");
        // The pool object stays inactive while Prefab and InitialCount are set, so the fill on
        // activation sees them and leaves two instances waiting.
        poolObject.SetActive(false);
        ProbePool pool = poolObject.AddComponent<ProbePool>();
        pool.Prefab = prefab.GetComponent<Probe>();
        pool.InitialCount = 2;
        poolObject.SetActive(true);
        Assert.Equal(2, pool.Inactive.Count);

        Probe first = pool.Spawn(Vector3.one, Quaternion.identity);
        // Spawn runs while the object is still inactive; activation and the position come after
        // it.
        Assert.False(first.ActiveAtSpawn);
        Assert.True(first.gameObject.activeSelf);
        Assert.Equal(Vector3.one, first.transform.position);
        pool.Despawn(first);
        // The second Despawn of the same object is ignored, so only one call reaches it.
        pool.Despawn(first);
        Assert.Equal(1, first.Despawns);
        Assert.False(first.gameObject.activeSelf);
        Assert.Same(first, pool.Spawn(Vector3.zero, Quaternion.identity));

        // With both initial instances now out, the next spawn grows the pool. Initialize runs once
        // for the new instance, and false leaves it inactive. DespawnAll then returns all three.
        pool.Spawn(Vector3.zero, Quaternion.identity);
        Probe grown = pool.Spawn(Vector3.zero, null, false);
        Assert.Equal(1, grown.Initializes);
        Assert.False(grown.gameObject.activeSelf);
        pool.DespawnAll();
        Assert.Equal(3, pool.Inactive.Count);
    }
}
