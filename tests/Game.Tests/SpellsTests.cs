/*
 * Drives the game's spells through simulated mouse and keyboard input, in a scene built fresh for
 * each test. The constructor activates the difficulty and respawns the player at the origin.
 * Helpers place a dummy along +x and aim at it, measure its lost health, tap inputs, record
 * projectile hits and level upgrades directly. Each test equips spells into slots, casts them with
 * Hold or Tap, and advances the clock with Host.Run. It then asserts damage, charges, cast states,
 * currency and stats.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static Play;

public class SpellsTests : WorldTest
{
    readonly GameScene scene;
    readonly Player player;

    public SpellsTests()
    {
        // Activating the difficulty, respawning at the origin and then running 2.5 seconds gives
        // every test a live player with the default loadout before its first cast.
        scene = GameScene.Build();
        player = scene.Player;
        scene.RunManager.Difficulty.Activate();
        player.StartCoroutine(player.Respawn(Vector3.zero));
        Host.Run(2.5f);
    }

    /// <summary>A dummy at distance along +x, the player back at the origin aiming at it.</summary>
    Entity Target(float distance)
    {
        // The dummy is made first, then the player is moved back to the origin, since earlier
        // casts such as dashes or rail teleports can leave it elsewhere.
        Entity dummy = Dummy(Vector3.right * distance);
        player.transform.position = Vector3.zero;
        Aim(dummy.transform.position);
        return dummy;
    }

    /// <summary>
    /// Health taken since the dummy was made or last refilled. A fresh dummy hit by one 10-damage
    /// missile gives 10. Tests reset it by setting Amount back to Max.
    /// </summary>
    static float Lost(Entity dummy) => dummy.Health.Max - dummy.Health.Amount;

    static void Tap(UnityEngine.InputSystem.Controls.ButtonControl button, float after = 0.5f)
    {
        // A 0.05-second press counts as one tap. The default 0.5 seconds afterward lets a cast's
        // projectiles land.
        Hold(button, 0.05f);
        Host.Run(after);
    }

    // P3
    [Fact]
    public void SpellsAreBoughtIntoFreeSlotsRefusedWhenFullSwappedAndSold()
    {
        // The default loadout fills indices 0 and 2 and leaves 1 and 3 free, so the purchases
        // below land in 1 and then 3.
        Assert.Equal(new[] { "Magic Missile", null, "Dash", null }, player.Spells.Spells.Select(s => s?.name));
        ComposedSpell lightning = scene.SpellPrefab<ChainLightningSpell>().ComposedSpell;
        Assert.Equal(OnCanInteractResult.YesCanInteract, Buy(player, lightning));
        // Buying an owned spell again is refused rather than filling a second slot.
        Assert.Equal(OnCanInteractResult.NoAlreadyOwned, Buy(player, lightning));
        Buy(player, scene.SpellPrefab<BerzerkSpell>().ComposedSpell);
        Assert.Equal(new[] { "Magic Missile", "Chain Lightning", "Dash", "Berzerk" }, player.Spells.Spells.Select(s => s.name));
        // With all four slots taken, a further spell is refused.
        Assert.Equal(OnCanInteractResult.NoNotEnoughSpellSlots, Buy(player, scene.SpellPrefab<NovaSpell>().ComposedSpell));

        player.Spells.SwapSpells(0, 1);
        ComposedSpell missile = player.Spells.Spells[1];
        // After swapping indices 0 and 1, the missile's CurrentSlot reads 2, one more than its
        // index.
        Assert.Equal(2, missile.Spell.CurrentSlot);
        Entity dummy = Target(6f);
        // The right button fires whatever sits at index 1, now the missile, which deals 10.
        Hold(Mouse.current.rightButton, 0.1f);
        Host.Run(0.5f);
        Assert.Equal(10f, Lost(dummy));

        int currency = player.Currency.Amount;
        // Selling empties the slot, destroys the spell (hence the Unity null comparison below) and
        // pays 75.
        missile.ShopItem.Sell();
        Host.Run(0.1f);
        Assert.Null(player.Spells.Spells[1]);
        Assert.True(missile == null);
        Assert.Equal(currency + 75, player.Currency.Amount);
        Assert.Equal(OnCanInteractResult.YesCanInteract, Buy(player, scene.SpellPrefab<BloodSacrificeSpell>().ComposedSpell));
        // Blood Sacrifice is bought into the freed index 1 and moved to 3. Once it sits there, the
        // player holds one orbital.
        player.Spells.SwapSpells(1, 3);
        Assert.Equal(1, player.HasOrbitals);

        // P9: selling Blood Sacrifice takes its orbitals back and pays.
        ComposedSpell blood = player.Spells.Spells[3];
        currency = player.Currency.Amount;
        // The price is read from the item itself. Selling must clear the slot, remove the orbital
        // and add exactly SellCost, all checked in one tuple.
        int price = blood.ShopItem.SellCost;
        blood.ShopItem.Sell();
        Host.Run(0.1f);
        Assert.Equal((null, 0, currency + price), (player.Spells.Spells[3], player.HasOrbitals, player.Currency.Amount));
    }

    // P4
    [Fact]
    public void CooldownBlocksASecondCastAndChargesRefill()
    {
        // Index 1 is cast with the right button and index 0 with the left, as the taps throughout
        // these tests show.
        PlaceDamageSourceSpell pool = Equip<PlaceDamageSourceSpell>(scene, 1);
        Entity dummy = Target(6f);
        Tap(Mouse.current.rightButton, 0.3f);
        // 0.3 seconds after the tap the pool is cooling down, with CurrentStateProgress somewhere
        // in 0.05 to 0.5.
        Assert.Equal(CastState.Cooldown, pool.State);
        Assert.InRange(pool.ComposedSpell.CurrentStateProgress, 0.05f, 0.5f);
        // A second tap during the cooldown places no second pool. The only feedback is a floating
        // text ending in "s".
        Tap(Mouse.current.rightButton, 0.1f);
        Assert.Single(Object.FindObjectsOfType<EnterStayExitAnimation>());
        Assert.Contains(Object.FindObjectsOfType<FloatingTextUI>(), t => t.Text.text.EndsWith("s"));
        // Two more seconds are enough for the cooldown to end.
        Host.Run(2f);
        Assert.Equal(CastState.Idle, pool.State);

        SlashSpell slash = Equip<SlashSpell>(scene, 0);
        // 2.5 seconds lets the freshly equipped slash reach 3 charges.
        Host.Run(2.5f);
        Assert.Equal(3, slash.Charges);
        Tap(Mouse.current.leftButton);
        Assert.Equal(2, slash.Charges);
        // One spent charge is back within 2.5 seconds.
        Host.Run(2.5f);
        Assert.Equal(3, slash.Charges);
        // Three taps 0.4 seconds apart spend every charge. The spell then sits in Recharging and
        // has all three back within one second.
        for (int i = 0; i < 3; i++)
            Tap(Mouse.current.leftButton, 0.4f);
        Assert.Equal(0, slash.Charges);
        Assert.Equal(CastState.Recharging, slash.State);
        Host.Run(1f);
        Assert.Equal(3, slash.Charges);
        Assert.Equal(CastState.Idle, slash.State);

        ProjectileSpell missile = Equip<ProjectileSpell>(scene, 0);
        Aim(dummy.transform.position);
        // Lost counts every hit since the dummy was made, the pool's damage included, so this
        // bounds the running total.
        player.StartCoroutine(missile.Test(0.4f));
        Host.Run(0.8f);
        Assert.True(Lost(dummy) >= 20f);
    }

    // P5
    [Fact]
    public void ProjectileSpellsFlyAndHit()
    {
        Entity dummy = Target(6f);
        DamageType type = default;
        dummy.Health.Modified += (h, d) => type = d.Type;
        // With the 0.25 fire-rate value seen in the buff test, a 0.6-second hold fires at 0, 0.25
        // and 0.5 seconds. That is three 10-damage Arcane hits, 30 in all.
        Hold(Mouse.current.leftButton, 0.6f);
        Host.Run(0.5f);
        Assert.Equal(30f, Lost(dummy));
        Assert.Equal(DamageType.Arcane, type);

        PulseProjectileSpell pulse = Equip<PulseProjectileSpell>(scene, 0);
        // 3.5 seconds fills the pulse spell's charges. The dummy is then refilled so only this
        // cast counts.
        Host.Run(3.5f);
        dummy.Health.Amount = dummy.Health.Max;
        Tap(Mouse.current.leftButton, 0.6f);
        // One tap spends every charge: three pulses each taking 8 plus 6, 42 in all, after which
        // the spell is recharging.
        Assert.Equal(3 * (8f + 6f), Lost(dummy));
        Assert.Equal(CastState.Recharging, pulse.State);
        Host.Run(1.5f);

        Equip<BarrageProjectileSpell>(scene, 1);
        dummy.Health.Amount = dummy.Health.Max;
        // While the barrage is held for 1.2 seconds, five projectiles exist. After release all
        // five land, for 5 × 8 = 40.
        Mouse.current.rightButton.HostPress();
        Host.Run(1.2f);
        Assert.Equal(5, Object.FindObjectsOfType<Projectile>().Length);
        Mouse.current.rightButton.HostRelease();
        Host.Run(1f);
        Assert.Equal(5 * 8f, Lost(dummy));

        BoomerangSpell boomerang = Equip<BoomerangSpell>(scene, 0);
        dummy.Health.Amount = dummy.Health.Max;
        Tap(Mouse.current.leftButton);
        // One boomerang flies and the spell is in cooldown, so the immediate second tap adds none.
        Assert.Single(Object.FindObjectsOfType<BoomerangProjectile>());
        Assert.Equal(CastState.Cooldown, boomerang.State);
        Tap(Mouse.current.leftButton, 0f);
        // Waits up to 1.5 seconds for the boomerang to go. The extra 0.05 seconds lets the spell
        // settle back to Idle.
        Host.RunUntil(() => Object.FindObjectsOfType<BoomerangProjectile>().Length == 0, 1.5f);
        Host.Run(0.05f);
        Assert.Empty(Object.FindObjectsOfType<BoomerangProjectile>());
        Assert.Equal(CastState.Idle, boomerang.State);
        Assert.True(Lost(dummy) >= 12f);
    }

    // P6
    [Fact]
    public void ChainLightningJumpsBeamLocksOnAPoolIsPlacedAndCorpsesExplode()
    {
        ChainLightningSpell lightning = Equip<ChainLightningSpell>(scene, 1);
        // Three dummies 4 units apart along the aim line, the nearest 4 from the player.
        Entity[] row = { Dummy(Vector3.right * 4f), Dummy(Vector3.right * 8f), Dummy(Vector3.right * 12f) };
        Aim(row[0].transform.position);
        // 3.5 seconds fills the charges, and one tap leaves 2.
        Host.Run(3.5f);
        Tap(Mouse.current.rightButton, 0.2f);
        // Damage grows by 2 per jump: 12 on the first dummy, then 14 and 16 down the row.
        Assert.Equal(new[] { 12f, 14f, 16f }, row.Select(Lost));
        Assert.Equal(2, lightning.Charges);
        Assert.True(lightning.LineRenderer.enabled);
        // 0.2 seconds after the cast, the bolt's line is shown with its width below full. Half a
        // second later it is hidden.
        Assert.InRange(lightning.LineRenderer.widthMultiplier, 0.5f, 0.99f);
        Host.Run(0.5f);
        Assert.False(lightning.LineRenderer.enabled);
        player.transform.position = Vector3.back * 10f;
        Aim(Vector3.back * 16f);
        Tap(Mouse.current.rightButton);
        Assert.Equal(2, lightning.Charges);
        foreach (Entity e in row) Object.Destroy(e.gameObject);

        BeamSpell beam = Equip<BeamSpell>(scene, 0);
        Entity dummy = Target(8f);
        // The player is hurt by 30 first so the beam's healing can be measured.
        player.Health.Modify(new DamageInfo { Delta = -30 });
        Mouse.current.leftButton.HostPress();
        Host.Run(0.75f);
        float first = Lost(dummy);
        Host.Run(0.75f);
        Mouse.current.leftButton.HostRelease();
        // The second 0.75 seconds of beaming deals more than the first, so damage rises the longer
        // the beam is held.
        Assert.True(Lost(dummy) - first > first);
        // Healing is a quarter of the damage dealt, rounded up. For example, 40 lost heals
        // ceil(10) = 10, leaving Max − 20.
        Assert.Equal(player.Health.Max - 30 + Mathf.Ceil(Lost(dummy) * 0.25f), player.Health.Amount, 3f);
        Assert.Contains(dummy.StatusEffects, e => e is ChilledStatusEffect);

        Equip<PlaceDamageSourceSpell>(scene, 1);
        dummy.Health.Amount = dummy.Health.Max;
        Aim(dummy.transform.position);
        DamageType type = default;
        dummy.Health.Modified += (h, d) => type = d.Type;
        Hold(Mouse.current.rightButton, 0.3f);
        // Nothing hits during the first 0.3 seconds after placing the pool.
        Assert.Equal(0f, Lost(dummy));
        Host.Run(1f);
        // The next second deals 15 to 25 Arcane damage. Three seconds later the pool's animation
        // is gone.
        Assert.InRange(Lost(dummy), 15f, 25f);
        Assert.Equal(DamageType.Arcane, type);
        Host.Run(3f);
        Assert.Empty(Object.FindObjectsOfType<EnterStayExitAnimation>());

        Equip<CorpseExplosionSpell>(scene, 1);
        dummy.Health.Amount = dummy.Health.Max;
        // A second dummy at 7 is killed, and a corpse taken from the pool gets its Health, so the
        // explosion has a corpse to use.
        Entity dead = Dummy(Vector3.right * 7f, 10f);
        dead.Kill();
        scene.CorpsePool.Spawn(dead.transform.position, Quaternion.identity).Health = dead.Health;
        Aim(dummy.transform.position);
        Tap(Mouse.current.rightButton);
        // The explosion deals 30 to the living dummy, the dead entity is destroyed, and 4 corpses
        // are left inactive in the pool.
        Assert.Equal(30f, Lost(dummy));
        Assert.True(dead == null);
        Assert.Equal(4, scene.CorpsePool.Inactive.Count);
    }

    // P7
    [Fact]
    public void NovaGrowsWhileChargedRailPiercesAndSlashSwings()
    {
        NovaSpell nova = Equip<NovaSpell>(scene, 1);
        Entity dummy = Target(3f);
        // Holding the nova grows its preview, and after 1.2 seconds it is charged.
        Mouse.current.rightButton.HostPress();
        Host.Run(0.4f);
        float early = nova.PreviewCharge.localScale.x;
        Host.Run(0.8f);
        Assert.True(nova.PreviewCharge.localScale.x > early);
        Assert.True(nova.IsCharged);
        // Releasing a charged nova sends out 16 projectiles, which put at least 25 on the dummy 3
        // units away.
        Mouse.current.rightButton.HostRelease();
        Host.Run(0.35f);
        Assert.Equal(16, Object.FindObjectsOfType<Projectile>().Length);
        Host.Run(0.5f);
        Assert.True(Lost(dummy) >= 25f);
        Host.Run(1.5f);
        // An uncharged 0.1-second press sends out no projectiles at all.
        Hold(Mouse.current.rightButton, 0.1f);
        Host.Run(0.35f);
        Assert.Empty(Object.FindObjectsOfType<Projectile>());

        Equip<RailSpell>(scene, 0);
        Object.Destroy(dummy.gameObject);
        dummy = Target(5f);
        Entity second = Dummy(Vector3.right * 10f), third = Dummy(Vector3.right * 15f);
        // A tapped rail shot deals 30 to the first dummy.
        Tap(Mouse.current.leftButton, 0.8f);
        Assert.Equal(30f, Lost(dummy));
        // A 0.6-second hold fires a charged shot of 120. It pierces the dummies at 5 and 10 and
        // leaves the one at 15 untouched.
        Hold(Mouse.current.leftButton, 0.6f);
        Host.Run(0.1f);
        Assert.Equal(30f + 120f, Lost(dummy));
        Assert.Equal(30f + 120f, Lost(second));
        Assert.Equal(0f, Lost(third));

        SlashSpell slash = Equip<SlashSpell>(scene, 0);
        // The dummy is pulled in to 1.5 units and refilled before the swings.
        dummy.transform.position = Vector3.right * 1.5f;
        dummy.Health.Amount = dummy.Health.Max;
        Host.Run(2.5f);
        for (int i = 0; i < 2; i++)
        {
            // The player is reset to the origin before each swing so both start from the same
            // spot.
            player.transform.position = Vector3.zero;
            Tap(Mouse.current.leftButton, 0.3f);
        }
        Assert.True(Lost(dummy) >= 30f);
        Assert.Contains(dummy.StatusEffects, e => e is BleedStatusEffect);
        Host.Run(2.5f);
        player.transform.position = Vector3.zero;
        // Holding the slash for a second raises OmniSlashed, which this flag records.
        bool omni = false;
        slash.OmniSlashed += ds => omni = true;
        Hold(Mouse.current.leftButton, 1f);
        Host.Run(0.1f);
        Assert.True(omni);
    }

    // P7
    [Fact]
    public void ANovaTapHitsOnlyWithinTheRadiusItsPreviewShows()
    {
        NovaSpell nova = Equip<NovaSpell>(scene, 1);
        Entity near = Target(1.5f), far = Dummy(Vector3.right * 2.8f);
        Mouse.current.rightButton.HostPress();
        Host.Run(0.3f);
        // The preview's x scale divided by 2.25 is read as the radius, so a scale of 4.5 reads as
        // 2. It must fall within 1.5 to 2.5.
        float radius = nova.PreviewCharge.localScale.x / 2.25f;
        Mouse.current.rightButton.HostRelease();
        Host.Run(0.5f);
        Assert.InRange(radius, 1.5f, 2.5f);
        // The tap deals 25 to the dummy at 1.5 and nothing to the one at 2.8, beyond that radius.
        Assert.Equal((25f, 0f), (Lost(near), Lost(far)));
    }

    // P8
    [Fact]
    public void MovementAndBuffSpellsMoveThePlayerAndChangeStats()
    {
        // A brief D press gives the dash a +x heading, then the player settles for 0.2 seconds.
        Keyboard.current.HostPress(Key.D);
        Host.Run(0.05f);
        Keyboard.current.HostRelease(Key.D);
        Host.Run(0.2f);
        float start = player.transform.position.x;
        Hold(Key.Space, 0.05f);
        // While dashing, the player sits on the PlayerDash layer. 0.4 seconds later it has moved
        // about 5 units and is back on Player.
        Assert.Equal(LayerMask.NameToLayer("PlayerDash"), player.gameObject.layer);
        Host.Run(0.4f);
        Assert.Equal(start + 5f, player.transform.position.x, 0.3f);
        Assert.Equal(LayerMask.NameToLayer("Player"), player.gameObject.layer);

        Equip<LevitateSpell>(scene, 3);
        // Levitate lifts the player to about 2 units, where a 10-damage hit costs nothing. The
        // player is down again within 2 more seconds.
        Hold(Key.Q, 0.05f);
        Host.Run(1f);
        Assert.Equal(2f, player.transform.position.y, 0.2f);
        player.HitBox.DoDamage(new DamageInfo { Delta = -10, HitBox = player.HitBox });
        Assert.Equal(player.Health.Max, player.Health.Amount);
        Host.Run(2f);
        Assert.Equal(0f, player.transform.position.y, 0.1f);

        ProjectileSpell missile = (ProjectileSpell)player.Spells.Spells[0].Spell;
        Equip<BerzerkSpell>(scene, 3);
        // Berzerk halves the missile's fire-rate value from 0.25 to 0.125 and doubles movement
        // speed from 8 to 16. Both are restored after 4.5 seconds.
        Hold(Key.Q, 0.05f);
        Assert.Equal(0.125f, missile.Stats.FireRate.Value);
        Assert.Equal(16f, player.Stats.MovementSpeed);
        Host.Run(4.5f);
        Assert.Equal(0.25f, missile.Stats.FireRate.Value);
        Assert.Equal(8f, player.Stats.MovementSpeed);

        Equip<SlowMotionSpell>(scene, 3);
        // Slow motion halves Time.timeScale and also sets the fire-rate value to 0.125. Both are
        // restored within 3.5 seconds.
        Hold(Key.Q, 0.1f);
        Assert.Equal(0.5f, Time.timeScale);
        Assert.Equal(0.125f, missile.Stats.FireRate.Value);
        Host.Run(3.5f);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0.25f, missile.Stats.FireRate.Value);

        Equip<DamageMultiplierSpell>(scene, 3);
        Entity dummy = Target(6f);
        // With the multiplier active, one tapped missile deals 20 instead of 10.
        Tap(Key.Q, 0.3f);
        Tap(Mouse.current.leftButton, 0.6f);
        Assert.Equal(20f, Lost(dummy));

        Host.Run(4f);
        BloodSacrificeSpell blood = Equip<BloodSacrificeSpell>(scene, 1);
        // Blood Sacrifice costs 10 health and gives three orbitals. At exactly 10 health, a second
        // cast leaves health unchanged.
        Tap(Mouse.current.rightButton, 0.2f);
        Assert.Equal(player.Health.Max - 10f, player.Health.Amount);
        Assert.Equal(3, player.Orbitals.AllOrbitals.Count);
        player.Health.Amount = 10f;
        Host.Run(1.5f);
        Tap(Mouse.current.rightButton, 0.2f);
        Assert.Equal(10f, player.Health.Amount);

        // A dash cut short by the player's unspawning ends where it was cut.
        player.transform.position = Vector3.zero;
        Hold(Key.Space, 0.05f);
        // Unspawning right after the dash starts must leave the player between 0.5 and 3 units
        // along, short of the full 5.
        player.StartCoroutine(player.Unspawn());
        Host.Run(0.4f);
        Assert.InRange(player.transform.position.x, 0.5f, 3f);
    }

    /// <summary>
    /// Key counterpart of the button Tap, with no default delay.
    /// </summary>
    static void Tap(Key key, float after)
    {
        Hold(key, 0.05f);
        Host.Run(after);
    }

    // U1
    [Fact]
    public void ASpellUpgradeChosenFromARewardRaisesItsStatLevel()
    {
        ProjectileSpell missile = (ProjectileSpell)player.Spells.Spells[0].Spell;
        DamageSpellUpgrade damage = missile.GetComponent<DamageSpellUpgrade>();
        // The damage upgrade is offered among three, shown as text split by " | ". Choosing it
        // raises damage from 10 to 14 at level 1, and the selector is no longer interactable
        // afterward.
        string shown = TakeUpgrade(scene, missile, u => u == damage, 1, damage, missile.GetComponent<PierceSpellUpgrade>(), missile.GetComponent<FireBackwardsSpellUpgrade>());
        Assert.Equal(3, shown.Split(" | ").Length);
        Assert.Contains("10 -> 14", shown);
        Assert.Equal(1, damage.Level);
        Assert.Equal(14f, missile.Stats.Damage.Value);
        Assert.False(scene.SpellUpgradeSelector.gameObject.GetComponent<CanvasGroup>().interactable);
        NovaSpell notOwned = scene.SpellPrefab<NovaSpell>();
        // A reward built only for Nova, which the player does not own, cannot be bought.
        SpellUpgradeReward other = ShopItemManager.InitializeSpellUpgrade(scene.SpellUpgradeTemplate, notOwned.Upgrades.ToList(), new System.Collections.Generic.List<Spell> { notOwned }, scene.ShopItemManager.transform, new XRandom(1));
        Assert.Equal(OnCanInteractResult.NoApplicableSpell, other.CanPurchase(player.Interact, false));
    }

    /// <summary>The deltas of the projectile hits the dummy takes from now on.</summary>
    static System.Collections.Generic.List<float> Hits(Entity dummy)
    {
        // The handler stays attached for the dummy's lifetime, so callers clear the list between
        // volleys. Damage deltas are negative.
        var hits = new System.Collections.Generic.List<float>();
        dummy.Health.Modified += (h, d) => { if (d.Source is Projectile) hits.Add(d.Delta); };
        return hits;
    }

    /// <summary>
    /// Levels an upgrade directly, without a reward, on a spell in play or on a prefab. Calls past
    /// the last level leave it there, as the stat rules test shows.
    /// </summary>
    static T LevelUp<T>(Spell spell, int levels = 1) where T : SpellUpgrade
    {
        T upgrade = spell.GetComponent<T>();
        for (int i = 0; i < levels; i++)
            upgrade.LevelUp();
        return upgrade;
    }

    // U2: Magic Missile's behaviour upgrades
    [Fact]
    public void MissileUpgradesBurnChillSplitMultishotLeechAndReachFurther()
    {
        ProjectileSpell missile = (ProjectileSpell)player.Spells.Spells[0].Spell;
        // One level each of burn, cold and lifesteal. The player's burn and chill counts read 1.
        LevelUp<ApplyBurnOnDamageSpellUpgrade>(missile);
        LevelUp<ApplyColdOnDamageSpellUpgrade>(missile);
        LevelUp<LifestealSpellUpgrade>(missile);
        Assert.Equal((1, 1), (player.HasBurn, player.HasChill));
        Entity dummy = Target(4f);
        // Hurting the player by 20 first lets the lifesteal heal show.
        player.Health.Modify(new DamageInfo { Delta = -20 });
        Tap(Mouse.current.leftButton, 0.3f);
        // One hit leaves a bleed of 3 damage and a chill of 3 on the dummy, and heals the player
        // by 1 to 3.
        Assert.Equal(3f, ((BleedStatusEffect)dummy.StatusEffects.First(e => e is BleedStatusEffect)).Damage);
        Assert.Equal(3f, ((ChilledStatusEffect)dummy.StatusEffects.First(e => e is ChilledStatusEffect)).Damp);
        Assert.InRange(player.Health.Amount, player.Health.Max - 19, player.Health.Max - 17);
        HitBox tail = Object.Instantiate(scene.EnemyPrefab<WormEnemy>().TailPrefab).GetComponent<HitBox>();
        float health = player.Health.Amount;
        // A 5-damage hit on a worm tail, credited to the missile, heals exactly 1.
        tail.DoDamage(new DamageInfo { Delta = -5f, Source = missile, HitBox = tail });
        Assert.Equal(health + 1f, player.Health.Amount);

        LevelUp<MultishotSpellUpgrade>(missile);
        Object.Destroy(dummy.gameObject);
        dummy = Target(10f);
        // At 10 units, multishot fires two missiles of 8 each. One level of distance damage raises
        // both to 10 at the same range.
        var hits = Hits(dummy);
        Tap(Mouse.current.leftButton, 0.6f);
        Assert.Equal(new[] { -8f, -8f }, hits);
        LevelUp<DamageDistanceSpellUpgrade>(missile);
        hits.Clear();
        Tap(Mouse.current.leftButton, 0.6f);
        Assert.Equal(new[] { -10f, -10f }, hits);

        LevelUp<SplitOnHitSpellUpgrade>(missile);
        // At 5 health the dummy dies to the first hit, which splits into two projectiles parented
        // to the split upgrade.
        dummy.Health.Amount = 5f;
        Tap(Mouse.current.leftButton, 0.05f);
        Host.RunUntil(() => !dummy.Health.IsAlive, 1f);
        Host.Run(0.05f);
        Assert.Equal(2, Object.FindObjectsOfType<Projectile>().Count(p => p.DamageParent is SplitOnHitSpellUpgrade));

        MultiplyCooldownByChargeIndexSpellUpgrade patience = LevelUp<MultiplyCooldownByChargeIndexSpellUpgrade>(missile);
        // With this upgrade, the fire-rate value is about 0.25 after 0.1 seconds of holding and
        // about 0.125 after 2 seconds more.
        Mouse.current.leftButton.HostPress();
        Host.Run(0.1f);
        float early = missile.Stats.FireRate.Value;
        Host.Run(2f);
        Mouse.current.leftButton.HostRelease();
        Assert.Equal(0.25f, early, 0.02f);
        Assert.Equal(0.125f, missile.Stats.FireRate.Value, 0.01f);
    }

    // U2: Rail's behaviour upgrades
    [Fact]
    public void RailUpgradesRefireTeleportPunishMissesReachAndGuard()
    {
        RailSpell rail = Equip<RailSpell>(scene, 0);
        Entity dummy = Target(5f);
        Entity behind = Dummy(Vector3.left * 5f);
        // With second shot and fire backwards together, the dummy in front takes two 30-damage
        // hits and the one behind takes one.
        LevelUp<SecondShotSpellUpgrade>(rail);
        LevelUp<FireBackwardsSpellUpgrade>(rail);
        Tap(Mouse.current.leftButton, 0.6f);
        Assert.Equal(2 * 30f, Lost(dummy));
        Assert.Equal(30f, Lost(behind));
        Object.Destroy(behind.gameObject);

        // Uncharged, a 20-damage hit costs the full 20. While charging for 1.1 seconds the same
        // hit costs only 15, Max − 35 in all.
        ChargedDamageReductionSpellUpgrade guard = LevelUp<ChargedDamageReductionSpellUpgrade>(rail);
        player.HitBox.DoDamage(new DamageInfo { Delta = -20, HitBox = player.HitBox });
        Assert.Equal(player.Health.Max - 20, player.Health.Amount);
        Aim(Vector3.back * 10f);
        Mouse.current.leftButton.HostPress();
        Host.Run(1.1f);
        player.HitBox.DoDamage(new DamageInfo { Delta = -20, HitBox = player.HitBox });
        Mouse.current.leftButton.HostRelease();
        Host.Run(0.8f);
        Assert.Equal(player.Health.Max - 35, player.Health.Amount);

        // A missed shot boosts the next hit by 1.5. The first of the two shots deals 45 and the
        // second the plain 30.
        LevelUp<DamageMultiplierAfterMissSpellUpgrade>(rail);
        Aim(Vector3.back * 10f);
        Tap(Mouse.current.leftButton, 0.8f);
        Aim(dummy.transform.position);
        dummy.Health.Amount = dummy.Health.Max;
        Tap(Mouse.current.leftButton, 0.8f);
        Assert.Equal(45f + 30f, Lost(dummy));

        // With both upgrades, a 0.6-second charge extends range to 25. The shot hits the dummy at
        // 23 for at least 120 and carries the player past x = 20.
        LevelUp<ChargeRangeSpellUpgrade>(rail);
        LevelUp<RailTeleportSpellUpgrade>(rail);
        dummy.transform.position = Vector3.right * 23f;
        Aim(dummy.transform.position);
        dummy.Health.Amount = dummy.Health.Max;
        Mouse.current.leftButton.HostPress();
        Host.Run(0.6f);
        Assert.Equal(25f, rail.Stats.Range.Value);
        Mouse.current.leftButton.HostRelease();
        Host.Run(0.05f);
        Assert.True(Lost(dummy) >= 120f);
        Assert.True(player.transform.position.x > 20f);
    }

    // U2: Slash's behaviour upgrades and the other spells' hooks
    [Fact]
    public void SlashChargeDashAndReloadUpgradesChangeTheirSpells()
    {
        SlashSpell slash = Equip<SlashSpell>(scene, 0);
        LevelUp<LastSlashSpellUpgrade>(slash);
        LevelUp<SlashReflectsProjectiles>(slash);
        var sizes = new System.Collections.Generic.List<float>();
        // Records each swing's size. With the last-slash upgrade, the third of three is 1.5 times
        // the others.
        slash.Slashed += ds => sizes.Add(Mathf.Abs(ds.transform.localScale.z));
        Host.Run(2.5f);
        ProjectileManager bullets = Singleton<ProjectileManager>.Instance;
        // A bullet 2 units ahead, moving toward the player, is swung at. Reflecting marks it for
        // removal and spawns a projectile owned by the slash.
        FastProjectile bullet = bullets.Create(player.transform.position + Vector3.right * 2f + Vector3.up, Vector3.left * 5f, 5f, 10f);
        Tap(Mouse.current.leftButton, 0.4f);
        Assert.True(bullet.Remove);
        Assert.Contains(Object.FindObjectsOfType<Projectile>(), p => p.DamageParent is SlashSpell);
        Tap(Mouse.current.leftButton, 0.4f);
        Tap(Mouse.current.leftButton, 0.4f);
        Assert.Equal(new[] { 1f, 1f, 1.5f }, sizes);
        LevelUp<InfiniteChargesSpellUpgrade>(slash);
        // Infinite charges multiplies the base 3 charges by 99.
        Assert.Equal(3 * 99, slash.Stats.Charges.Value);

        ChainLightningSpell lightning = Equip<ChainLightningSpell>(scene, 1);
        // With the charge-index upgrade, one of two casts deals 1.5 × 12 = 18 and the other 12.
        LevelUp<ChargeIndexDamageSpellUpgrade>(lightning);
        Entity dummy = Target(4f);
        Host.Run(3.5f);
        Tap(Mouse.current.rightButton, 0.4f);
        Tap(Mouse.current.rightButton, 0.4f);
        Assert.Equal(12f * 1.5f + 12f, Lost(dummy));

        DashSpell dash = (DashSpell)player.Spells.Spells[2].Spell;
        // Dash spawn makes a dash toward the dummy at 3 deal at least 10.
        LevelUp<DashSpawnSpellUpgrade>(dash);
        dummy.transform.position = Vector3.right * 3f;
        dummy.Health.Amount = dummy.Health.Max;
        Keyboard.current.HostPress(Key.D);
        Host.Run(0.05f);
        Keyboard.current.HostRelease(Key.D);
        player.transform.position = Vector3.zero;
        Tap(Key.Space, 0.5f);
        Assert.True(Lost(dummy) >= 10f);

        PulseProjectileSpell pulse = Equip<PulseProjectileSpell>(scene, 0);
        // Tapping once the recharge is about 45% done refills all 3 charges at once.
        LevelUp<HotReloadSpellUpgrade>(pulse);
        Host.Run(3.5f);
        Tap(Mouse.current.leftButton, 0.2f);
        Host.RunUntil(() => pulse.ComposedSpell.CurrentStateProgress >= 0.45f, 2f);
        Assert.Equal(CastState.Recharging, pulse.State);
        Tap(Mouse.current.leftButton, 0f);
        Assert.Equal(3, pulse.Charges);
    }

    // Rules: LevelStat upgrades
    [Fact]
    public void AStatUpgradeMovesItsStatOneLevelAtATimeUpToTheLast()
    {
        ProjectileSpell missile = (ProjectileSpell)player.Spells.Spells[0].Spell;
        DamageSpellUpgrade damage = missile.GetComponent<DamageSpellUpgrade>();
        // Each level adds 4, so 10 → 14 → 18. Three calls stop at level 2, the last, where
        // CanUpgrade is false and the description is empty.
        Assert.Equal("10 -> 14", damage.GetLevelUpDescription());
        LevelUp<DamageSpellUpgrade>(missile, 3);
        Assert.Equal((2, 18f), (damage.Level, missile.Stats.Damage.Value));
        Assert.False(damage.CanUpgrade());
        Assert.Equal("", damage.GetLevelUpDescription());

        // The same rules hold on prefabs. After-miss reaches 1.5 at level 1, and burn deals 5 at
        // level 2 with HasBurn still 1. Last slash reaches a range multiplier of 1.5, and one
        // charges level takes slash from 3 to 4.
        DamageMultiplierAfterMissSpellUpgrade afterMiss = LevelUp<DamageMultiplierAfterMissSpellUpgrade>(scene.SpellPrefab<RailSpell>());
        Assert.Equal((1, 1.5f), (afterMiss.Level, afterMiss.Multiplier.Value));
        ApplyBurnOnDamageSpellUpgrade burn = LevelUp<ApplyBurnOnDamageSpellUpgrade>(missile, 2);
        Assert.Equal((2, 5f, 1), (burn.Level, burn.Damage.Value, player.HasBurn));
        LastSlashSpellUpgrade lastSlash = LevelUp<LastSlashSpellUpgrade>(scene.SpellPrefab<SlashSpell>());
        Assert.Equal((1, 1.5f), (lastSlash.Level, lastSlash.RangeMultiplier.Value));
        SlashSpell slash = scene.SpellPrefab<SlashSpell>();
        Assert.Equal(3, slash.Stats.Charges.Value);
        LevelUp<ChargesSpellUpgrade>(slash);
        Assert.Equal(4, slash.Stats.Charges.Value);
    }

    // Rules: a behaviour upgrade hooks its spell once, on its first level
    [Fact]
    public void ABehaviourUpgradeHooksItsSpellOnceOnItsFirstLevel()
    {
        RailSpell rail = Equip<RailSpell>(scene, 0);
        Entity dummy = Target(5f);
        // The plain rail deals 30 per tap. Two levels of second shot make it 90, three hits.
        Tap(Mouse.current.leftButton, 1f);
        Assert.Equal(30f, Lost(dummy));
        LevelUp<SecondShotSpellUpgrade>(rail, 2);
        dummy.Health.Amount = dummy.Health.Max;
        Tap(Mouse.current.leftButton, 1f);
        Assert.Equal(3 * 30f, Lost(dummy));
    }
}
