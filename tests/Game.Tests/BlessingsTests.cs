/*
 * Tests blessings taken as shop items. Each test gets a fresh GameScene whose difficulty is active
 * and whose player has respawned at the origin and had 2.5 s to settle. A blessing is taken
 * through ShopItem.CanPurchase and then its OnPurchase coroutine. Tests then check stats, health,
 * gold and spawned projectiles. Taking an owned blessing again raises its level, and selling or
 * removing it must give the stats back. Simulated time moves only through Host.Run and Host.Frame.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class BlessingsTests : WorldTest
{
    readonly GameScene scene;
    readonly Player player;

    public BlessingsTests()
    {
        scene = GameScene.Build();
        player = scene.Player;
        scene.RunManager.Difficulty.Activate();
        player.StartCoroutine(player.Respawn(Vector3.zero));
        Host.Run(2.5f);
    }

    /// <summary>
    /// Purchases only when CanPurchase says yes, then runs one frame for the OnPurchase coroutine.
    /// The check's result is returned either way, so refusals can be asserted.
    /// </summary>
    OnCanInteractResult Take(Blessing blessing)
    {
        ShopItem item = blessing.GetComponent<ShopItem>();
        OnCanInteractResult result = item.CanPurchase(player.Interact, false);
        if (result.IsYes())
        {
            player.StartCoroutine(item.OnPurchase(player.Interact));
            Host.Frame();
        }
        return result;
    }

    /// <summary>
    /// Waits 1.1 s first so hits within one test are spaced apart; a negative Delta is damage.
    /// </summary>
    void Hit(float amount)
    {
        Host.Run(1.1f);
        player.HitBox.DoDamage(new DamageInfo { Delta = -amount, HitBox = player.HitBox });
    }

    [Fact]
    public void ABlessingLevelsUpToItsMaxIsRefusedWithTheSlotsFullAndSellingEndsIt()
    {
        float baseMax = player.Health.Max;
        MaxHPBlessing maxHP = scene.BlessingPrefab<MaxHPBlessing>();
        for (int i = 0; i < 3; i++)
            Assert.Equal(OnCanInteractResult.YesCanInteract, Take(maxHP));
        Assert.Equal(OnCanInteractResult.NoAlreadyOwned, Take(maxHP));
        // Three takes leave level 2, counting from 0, and add 60 to max health, 20 per level. The
        // fourth take is refused as already owned.
        Assert.Equal((2, baseMax + 60), (maxHP.Level, player.Health.Max));
        Take(scene.BlessingPrefab<GoldMagnetBlessing>());
        Take(scene.BlessingPrefab<MovementSpeedBlessing>());
        // MaxHP, GoldMagnet and MovementSpeed fill the slots, so a fourth kind is refused until
        // one is sold.
        Assert.Equal(OnCanInteractResult.NoNotEnoughBlessingSlots, Take(scene.BlessingPrefab<MoneyBagsBlessing>()));
        maxHP.GetComponent<ShopItem>().Sell();
        Assert.False(maxHP.IsEquipped);
        Assert.Equal((0, baseMax), (maxHP.Level, player.Health.Max));
        Assert.Equal(OnCanInteractResult.YesCanInteract, Take(scene.BlessingPrefab<MoneyBagsBlessing>()));
    }

    [Fact]
    public void StatBlessingsChangeTheirStatAndGiveItBackWhenRemoved()
    {
        // Three extra slots make room for all four blessings taken below.
        player.Blessings.AddSlots(3);
        float speed = player.Stats.MovementSpeed, radius = player.Pickup.Radius.Value, chance = scene.PickupManager.HealthChance.Value;
        int cap = player.Stats.MaxCurrency;
        Blessing[] taken = { scene.BlessingPrefab<MovementSpeedBlessing>(), scene.BlessingPrefab<GoldMagnetBlessing>(), scene.BlessingPrefab<MoneyBagsBlessing>(), scene.BlessingPrefab<MoreHPDropsBlessing>() };
        foreach (Blessing blessing in taken)
            Take(blessing);
        // Taking the speed blessing a second time levels it up; at that level speed is expected at
        // 1.2 times the base.
        Take(taken[0]);
        Assert.Equal(speed * 1.2f, player.Stats.MovementSpeed, 3);
        Assert.Equal((radius + 2, cap + 500, chance + 0.05f), (player.Pickup.Radius.Value, player.Stats.MaxCurrency, scene.PickupManager.HealthChance.Value));
        foreach (Blessing blessing in taken)
            player.Blessings.Remove(blessing);
        Assert.Equal((speed, radius, cap, chance), (player.Stats.MovementSpeed, player.Pickup.Radius.Value, player.Stats.MaxCurrency, scene.PickupManager.HealthChance.Value));
    }

    [Fact]
    public void ALevelledGoldenShieldChargesOnceAHitAndNothingOnceSold()
    {
        GoldenShieldBlessing shield = scene.BlessingPrefab<GoldenShieldBlessing>();
        Take(shield);
        Take(shield);
        player.Currency.Modify(100);
        float health = player.Health.Amount;
        Hit(10);
        // With 100 gold, a 10-point hit costs 6 health and 10 gold. Once the shield is sold, the
        // same hit costs the full 10 health and no gold.
        Assert.Equal((health - 6, 90), (player.Health.Amount, player.Currency.Amount));
        shield.GetComponent<ShopItem>().Sell();
        health = player.Health.Amount;
        int gold = player.Currency.Amount;
        Hit(10);
        Assert.Equal((health - 10, gold), (player.Health.Amount, player.Currency.Amount));
    }

    [Fact]
    public void HasteOnKillHastesSpellsOnAKillAndNeverOnceSold()
    {
        HasteOnKillBlessing haste = scene.BlessingPrefab<HasteOnKillBlessing>();
        // Chance 1 and MinInterval 0 make every kill trigger the haste.
        haste.Chance = 1f;
        haste.MinInterval = 0f;
        Take(haste);
        Take(haste);
        Spell spell = player.Spells.Spells[0].Spell;
        float fireRate = spell.Stats.FireRate.Value;
        void Kill()
        {
            // A 10-health dummy 6 units to the right takes 10 damage from the spell, which kills
            // it.
            HitBox hitBox = Play.Dummy(Vector3.right * 6f, 10f).GetComponent<HitBox>();
            hitBox.DoDamage(new DamageInfo { Delta = -10f, Source = spell, HitBox = hitBox });
            Host.Frame();
        }
        Kill();
        Assert.Equal(fireRate * haste.Amount, spell.Stats.FireRate.Value);
        // 6 s pass before the sale. The second kill's check against the base fire rate needs the
        // first haste to no longer apply.
        Host.Run(6f);
        haste.GetComponent<ShopItem>().Sell();
        Kill();
        Assert.Equal(fireRate, spell.Stats.FireRate.Value);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AnExtraLifeCancelsOneLethalHitAndIsUsedUp()
    {
        ExtraLifeBlessing extraLife = scene.BlessingPrefab<ExtraLifeBlessing>();
        Take(extraLife);
        Hit(999);
        // The 999-point hit leaves the player at 30 health and uses up the blessing. The later
        // hit, with no blessing left, kills.
        Assert.Equal(30, player.Health.Amount);
        Assert.False(extraLife.IsEquipped);
        Host.Run(3.5f);
        Hit(999);
        Assert.False(player.Health.IsAlive);
    }

    [Fact]
    public void NovaOnHurtFiresOneEvenRingPerHitWhateverItsLevel()
    {
        NovaOnHurtBlessing nova = scene.BlessingPrefab<NovaOnHurtBlessing>();
        Take(nova);
        Take(nova);
        Hit(5);
        // Yaw of each projectile as seen from the player, rounded to whole degrees. % 360 folds a
        // rounded 360 onto 0.
        var directions = Object.FindObjectsOfType<Projectile>().Select(p => Mathf.RoundToInt(Quaternion.LookRotation(p.transform.position - player.transform.position - Vector3.up).eulerAngles.y) % 360).ToList();
        // Two levels still give one ring of 8, each in a different direction.
        Assert.Equal(8, directions.Count);
        Assert.Equal(8, directions.Distinct().Count());
    }

    [Fact]
    public void OrbitalsSpawnUpToTheirCountAndTheRadiusBlessingAddsOncePerLevel()
    {
        player.Blessings.AddSlots(1);
        Take(scene.BlessingPrefab<OrbitalBlessing>());
        Host.Run(3.5f);
        Assert.Single(player.Orbitals.AllOrbitals);
        float radius = player.Orbitals.Radius.Value;
        OrbitalRadiusBlessing wider = scene.BlessingPrefab<OrbitalRadiusBlessing>();
        Take(wider);
        Take(wider);
        // Two takes add 1 to the orbital radius in all, and removing the blessing takes it away
        // again.
        Assert.Equal(radius + 1f, player.Orbitals.Radius.Value);
        player.Blessings.Remove(wider);
        Assert.Equal(radius, player.Orbitals.Radius.Value);
    }

    // U4
    [Fact]
    public void NovaOnKillChilledFiresItsRingWhenTheKillingHitLandsOnAChilledTarget()
    {
        Take(scene.BlessingPrefab<NovaOnKillChilledBlessing>());
        Entity dummy = Play.Dummy(Vector3.right * 6f, 10f);
        new ChilledStatusEffect().Apply(dummy);
        HitBox hitBox = dummy.GetComponent<HitBox>();
        hitBox.DoDamage(new DamageInfo { Delta = -10f, Source = player.Spells.Spells[0], HitBox = hitBox });
        // The killing hit must clear the chilled status and leave a ring of 4 projectiles.
        Assert.Empty(dummy.StatusEffects);
        Assert.Equal(4, Object.FindObjectsOfType<Projectile>().Length);
    }

    [Fact]
    public void SwoleWidensSpellsOnlyAtFullHealth()
    {
        Host.Run(1f);
        SpellStats stats = player.Spells.Spells[0].Spell.Stats;
        float radius = stats.Radius.Value;
        Take(scene.BlessingPrefab<SwoleBlessing>());
        // At full health the radius is 1.2 times the base; after one hit it returns to the base.
        Assert.Equal(radius * 1.2f, stats.Radius.Value, 3);
        Hit(10);
        Assert.Equal(radius, stats.Radius.Value);
    }

    [Fact]
    public void OneShotProtectionLeavesAHealthyTargetJustBelowItsThreshold()
    {
        var protection = player.gameObject.AddComponent<OneShotProtection>();
        Host.Run(1.1f);
        player.Health.Modify(new DamageInfo { Delta = -999 });
        // A 999-point hit on a target above its threshold leaves it at Threshold - 1. The next one
        // finds it below the threshold and kills it.
        Assert.Equal(protection.Threshold - 1, player.Health.Amount);
        Host.Run(1.1f);
        player.Health.Modify(new DamageInfo { Delta = -999 });
        Assert.False(player.Health.IsAlive);
    }
}
