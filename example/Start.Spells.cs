// The spells' part of the run from the start: the player comes back with its default spells, casts
// each spell class from its button at a target dummy, meets cooldowns and charges, buys spells into
// free slots (and is refused with none), swaps and sells them, and picks spell upgrades from a reward.
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

public static class SpellsStart
{
    /// <summary>A target dummy: an Entity with a HitBox on the enemies layer that stays where it is put.</summary>
    public static Entity Dummy(Vector3 position, float health = 500f) => GameScene.TestTarget<Entity>("Target Dummy", position, null, health);

    /// <summary>Keeps the aim on a point on the ground, as a player following it with the cursor does.</summary>
    public static void Aim(Vector3 target)
    {
        Singleton<RunManager>.Instance.Player.Aim.TestMode(target);
        Host.Run(0.05f);
    }

    public static void Hold(ButtonControl button, float seconds)
    {
        button.HostPress();
        Host.Run(seconds);
        button.HostRelease();
    }

    public static void Hold(Key key, float seconds)
    {
        Keyboard.current.HostPress(key);
        Host.Run(seconds);
        Keyboard.current.HostRelease(key);
    }

    /// <summary>Buys a spell from the shop as a purchase does, after the shop's checks.</summary>
    public static OnCanInteractResult Buy(Player player, ComposedSpell prefab)
    {
        OnCanInteractResult result = prefab.ShopItem.CanPurchase(player.Interact, false);
        if (result.IsYes())
        {
            player.StartCoroutine(prefab.ShopItem.OnPurchase(player.Interact));
            Host.Run(0.1f);
        }
        return result;
    }

    /// <summary>Sells what is in the slot and buys the spell into it.</summary>
    public static T Equip<T>(GameScene scene, int slot) where T : Spell
    {
        Player player = scene.Player;
        if (player.Spells.Spells[slot] != null)
            player.StartCoroutine(Sell(player.Spells.Spells[slot]));
        Host.Run(0.1f);
        Buy(player, scene.SpellPrefab<T>().ComposedSpell);
        Host.Run(0.6f);
        return (T)player.Spells.Spells[slot].Spell;
    }

    /// <summary>Sells in the frame's update, as the sell bar does.</summary>
    static System.Collections.IEnumerator Sell(ComposedSpell spell)
    {
        yield return null;
        spell.ShopItem.Sell();
    }

    static string Slots(Player player) => string.Join(", ", player.Spells.Spells.Select(s => s == null ? "-" : s.name));

    static string Hp(Entity e) => e.Health.Amount.ToString("0");

    public static void Run(GameScene scene, int seed)
    {
        Player player = scene.Player;
        Vector3 origin = new Vector3(0f, 0f, -20f);
        scene.RunManager.Difficulty.Activate();
        player.Health.Amount = player.Health.Max;
        player.gameObject.SetActive(true);
        player.transform.position = origin;
        player.StartCoroutine(player.Respawn(origin));
        Host.Run(2.5f);
        Debug.Log($"[spells] the player is back with its default spells: {Slots(player)}");

        Vector3 ahead = origin + Vector3.right * 6f;
        Entity dummy = Dummy(ahead);
        Aim(ahead);
        Hold(Mouse.current.leftButton, 0.6f);
        Host.Run(0.5f);
        Debug.Log($"[spells] left mouse held 0.6 s: Magic Missile hits the dummy 6 m ahead, health {Hp(dummy)}/500");
        Object.Destroy(dummy.gameObject);

        Spell dash = player.Spells.Spells[2].Spell;
        Keyboard.current.HostPress(Key.D);
        Host.Run(0.05f);
        Keyboard.current.HostRelease(Key.D);
        Host.Run(0.3f);
        Vector3 before = player.transform.position;
        Hold(Key.Space, 0.05f);
        Host.Run(0.4f);
        Vector3 after = player.transform.position;
        CastState state = dash.State;
        Hold(Key.Space, 0.05f);
        Host.Run(0.3f);
        Debug.Log($"[spells] Space dashes {Vector3.Distance(before, after):0.0} m along the last move (state after: {state}); pressed again at once it stays at {player.transform.position.x:0.0} (state {dash.State})");
        Host.Run(2f);
        Debug.Log($"[spells] after the recharge and cooldown the dash has {dash.Charges} charge and is {dash.State}");
        player.transform.position = origin;
        Host.Run(0.2f);

        // The shop: a spell goes to its preferred free slot; with every slot taken, or owned already, it is refused.
        ComposedSpell lightningItem = scene.SpellPrefab<ChainLightningSpell>().ComposedSpell;
        Buy(player, lightningItem);
        OnCanInteractResult again = Buy(player, lightningItem);
        Buy(player, scene.SpellPrefab<BerzerkSpell>().ComposedSpell);
        OnCanInteractResult full = Buy(player, scene.SpellPrefab<NovaSpell>().ComposedSpell);
        Debug.Log($"[spells] bought Chain Lightning and Berzerk: {Slots(player)}; Chain Lightning again: {again}; Nova with no free slot: {full}");
        player.Spells.SwapSpells(0, 1);
        Debug.Log($"[spells] slots 1 and 2 swapped: {Slots(player)}; Magic Missile now answers input slot {player.Spells.Spells[1].Spell.CurrentSlot}");
        player.Spells.SwapSpells(0, 1);

        // Chain lightning: right mouse; it jumps along three dummies, and a miss gives its charge back.
        Entity[] row = { Dummy(origin + Vector3.right * 4f), Dummy(origin + Vector3.right * 8f), Dummy(origin + Vector3.right * 12f) };
        ChainLightningSpell lightning = (ChainLightningSpell)player.Spells.Spells[1].Spell;
        Aim(origin + Vector3.right * 4f);
        Host.Run(3.5f);
        int charges = lightning.Charges;
        Hold(Mouse.current.rightButton, 0.05f);
        Host.Run(0.2f);
        bool flash = lightning.LineRenderer.enabled;
        Host.Run(0.6f);
        Debug.Log($"[spells] Chain Lightning jumps along the row: health {string.Join(", ", row.Select(Hp))} (charges {charges} -> {lightning.Charges}), line shown {flash}, faded {!lightning.LineRenderer.enabled}");
        player.transform.position = origin + Vector3.back * 10f;
        Aim(origin + Vector3.back * 16f);
        charges = lightning.Charges;
        Hold(Mouse.current.rightButton, 0.05f);
        Host.Run(0.4f);
        Debug.Log($"[spells] aimed at nothing it misses and keeps its charge: {charges} -> {lightning.Charges}");

        // Pulse: one press empties the charges in a burst; each bolt bursts on the dummy.
        Reset(player, origin, row[0]);
        Pulse(scene, row);
        foreach (Entity e in row) Object.Destroy(e.gameObject);
        Host.Run(0.1f);
        Casts(scene, origin);
        Upgrades(scene, origin, seed);
    }

    /// <summary>Puts the player back at the origin aiming at the dummy, whose health is refilled.</summary>
    static void Reset(Player player, Vector3 origin, Entity dummy)
    {
        player.transform.position = origin;
        player.Rigidbody.velocity = Vector3.zero;
        dummy.Health.Amount = dummy.Health.Max;
        Aim(dummy.transform.position);
        Host.Run(0.3f);
    }

    static void Pulse(GameScene scene, Entity[] row)
    {
        Player player = scene.Player;
        PulseProjectileSpell pulse = Equip<PulseProjectileSpell>(scene, 0);
        Host.Run(3.5f);
        float before = row[0].Health.Amount;
        Hold(Mouse.current.leftButton, 0.05f);
        Host.Run(0.6f);
        Debug.Log($"[spells] Pulse empties its {pulse.Stats.Charges.Value} charges at once: the first dummy {before:0} -> {Hp(row[0])} (bolts 8 and bursts 6 each); now {pulse.State} with {pulse.Charges} charges");
        Host.Run(1.5f);
        Debug.Log($"[spells] after {pulse.Stats.RechargeTime.Value} s the charges are back: {pulse.Charges}");
    }

    static void Casts(GameScene scene, Vector3 origin)
    {
        Player player = scene.Player;
        Vector3 right = Vector3.right;

        BarrageProjectileSpell barrage = Equip<BarrageProjectileSpell>(scene, 1);
        Entity dummy = Dummy(origin + right * 8f);
        Reset(player, origin, dummy);
        Mouse.current.rightButton.HostPress();
        Host.Run(1.2f);
        int gathered = Object.FindObjectsOfType<Projectile>().Length;
        Mouse.current.rightButton.HostRelease();
        Host.Run(1f);
        Debug.Log($"[spells] Barrage: right mouse held 1.2 s gathers its projectiles, release fires the {gathered}: dummy health {Hp(dummy)}/500");

        BoomerangSpell boomerang = Equip<BoomerangSpell>(scene, 0);
        Reset(player, origin, dummy);
        Hold(Mouse.current.leftButton, 0.05f);
        Host.Run(0.5f);
        int out1 = Object.FindObjectsOfType<BoomerangProjectile>().Length;
        Hold(Mouse.current.leftButton, 0.05f);
        Host.RunUntil(() => Object.FindObjectsOfType<BoomerangProjectile>().Length == 0, 3f);
        Debug.Log($"[spells] Boomerang: thrown ({out1} out), pressed again it comes back and is caught ({Object.FindObjectsOfType<BoomerangProjectile>().Length} out, spell {boomerang.State}); dummy health {Hp(dummy)}");

        BeamSpell beam = Equip<BeamSpell>(scene, 0);
        Reset(player, origin, dummy);
        player.Health.Modify(new DamageInfo { Delta = -30 });
        float hurt = player.Health.Amount, was = dummy.Health.Amount;
        Hold(Mouse.current.leftButton, 1.5f);
        Host.Run(0.2f);
        Debug.Log($"[spells] Beam held 1.5 s locks on the dummy: {was:0} -> {Hp(dummy)}, growing damage; it heals the player {hurt:0} -> {player.Health.Amount:0} and chills the dummy: {dummy.StatusEffects.Any(e => e is ChilledStatusEffect)}");

        PlaceDamageSourceSpell fire = Equip<PlaceDamageSourceSpell>(scene, 1);
        Reset(player, origin, dummy);
        was = dummy.Health.Amount;
        Hold(Mouse.current.rightButton, 0.2f);
        Host.Run(1f);
        float mid = dummy.Health.Amount;
        Host.Run(3.5f);
        Debug.Log($"[spells] Fire Pool placed on the dummy at release: {was:0} -> {mid:0} after 1 s -> {Hp(dummy)} when it is gone ({Object.FindObjectsOfType<EnterStayExitAnimation>().Length} left)");

        CorpseExplosionSpell corpses = Equip<CorpseExplosionSpell>(scene, 1);
        Entity dead = Dummy(origin + right * 7f, 10f);
        dead.Kill();
        Corpse corpse = scene.CorpsePool.Spawn(dead.transform.position, Quaternion.identity);
        corpse.Health = dead.Health;
        Reset(player, origin, dummy);
        was = dummy.Health.Amount;
        Hold(Mouse.current.rightButton, 0.05f);
        Host.Run(0.5f);
        Debug.Log($"[spells] Corpse Explosion at the aim point: the corpse explodes ({scene.CorpsePool.Inactive.Count} of 4 corpses back in the pool), the dummy next to it {was:0} -> {Hp(dummy)}");

        NovaSpell nova = Equip<NovaSpell>(scene, 1);
        dummy.transform.position = origin + right * 3f;
        Reset(player, origin, dummy);
        was = dummy.Health.Amount;
        Mouse.current.rightButton.HostPress();
        Host.Run(0.5f);
        float half = nova.PreviewCharge.localScale.x;
        Host.Run(0.7f);
        float full = nova.PreviewCharge.localScale.x;
        Mouse.current.rightButton.HostRelease();
        Host.Run(0.3f);
        int ring = Object.FindObjectsOfType<Projectile>().Length;
        Host.Run(0.3f);
        Debug.Log($"[spells] Nova held: preview {half:0.0} at 0.5 s, {full:0.0} when charged; released it hits the dummy {was:0} -> {Hp(dummy)}, fires a ring of {ring} projectiles and chills: {dummy.StatusEffects.Any(e => e is ChilledStatusEffect)}");
        Host.Run(2f);

        RailSpell rail = Equip<RailSpell>(scene, 0);
        dummy.transform.position = origin + right * 5f;
        Entity behind = Dummy(origin + right * 10f);
        Entity third = Dummy(origin + right * 15f);
        Reset(player, origin, dummy);
        was = dummy.Health.Amount;
        Hold(Mouse.current.leftButton, 0.15f);
        Host.Run(0.8f);
        float weak = was - dummy.Health.Amount;
        was = dummy.Health.Amount;
        Hold(Mouse.current.leftButton, 0.6f);
        Host.Run(0.8f);
        Debug.Log($"[spells] Rail: a tap deals {weak:0}; released in the super window {was - dummy.Health.Amount:0}, piercing to the second dummy ({Hp(behind)}) and stopping there (third {Hp(third)})");
        Object.Destroy(behind.gameObject);
        Object.Destroy(third.gameObject);

        SlashSpell slash = Equip<SlashSpell>(scene, 0);
        dummy.transform.position = origin + right * 1.5f;
        Reset(player, origin, dummy);
        Host.Run(2.5f);
        was = dummy.Health.Amount;
        for (int i = 0; i < 3; i++)
        {
            player.transform.position = origin;
            Hold(Mouse.current.leftButton, 0.05f);
            Host.Run(0.4f);
        }
        Debug.Log($"[spells] Slash: three swings {was:0} -> {Hp(dummy)} and it bleeds: {dummy.StatusEffects.Any(e => e is BleedStatusEffect)}; out of charges it is {slash.State}");
        Host.Run(2.5f);
        Reset(player, origin, dummy);
        was = dummy.Health.Amount;
        Hold(Mouse.current.leftButton, 1f);
        Host.Run(0.3f);
        Debug.Log($"[spells] Slash held past its charge time: swing and all-round slash {was:0} -> {Hp(dummy)}");

        LevitateSpell levitate = Equip<LevitateSpell>(scene, 3);
        Reset(player, origin, dummy);
        Hold(Key.Q, 0.05f);
        Host.Run(1f);
        float height = player.transform.position.y;
        float hp = player.Health.Amount;
        player.HitBox.DoDamage(new DamageInfo { Delta = -10, HitBox = player.HitBox });
        Host.Run(2f);
        Debug.Log($"[spells] Q levitates: {height:0.0} m up, a hit while aloft leaves health {hp:0} -> {player.Health.Amount:0}; afterwards back at {player.transform.position.y:0.0} m");

        ProjectileSpell missile = Equip<ProjectileSpell>(scene, 0);
        BerzerkSpell berzerk = Equip<BerzerkSpell>(scene, 3);
        float rate = missile.Stats.FireRate.Value, speed = player.Stats.MovementSpeed;
        Hold(Key.Q, 0.05f);
        Host.Run(0.2f);
        Debug.Log($"[spells] Berzerk: Magic Missile fire interval {rate} -> {missile.Stats.FireRate.Value} s, movement speed {speed} -> {player.Stats.MovementSpeed}");
        Host.Run(4f);
        Debug.Log($"[spells] after {berzerk.Stats.Duration.Value} s: {missile.Stats.FireRate.Value} s and {player.Stats.MovementSpeed}");

        SlowMotionSpell slowMotion = Equip<SlowMotionSpell>(scene, 3);
        Hold(Key.Q, 0.05f);
        Host.Run(0.2f);
        Debug.Log($"[spells] Slow Motion: time scale {Time.timeScale}, Magic Missile fire interval {missile.Stats.FireRate.Value} s");
        Host.Run(3.5f);
        Debug.Log($"[spells] after it: time scale {Time.timeScale}");

        DamageMultiplierSpell multiplier = Equip<DamageMultiplierSpell>(scene, 3);
        dummy.transform.position = origin + right * 6f;
        Reset(player, origin, dummy);
        Hold(Key.Q, 0.05f);
        Host.Run(0.3f);
        was = dummy.Health.Amount;
        Hold(Mouse.current.leftButton, 0.1f);
        Host.Run(0.6f);
        Debug.Log($"[spells] Damage Multiplier: one Magic Missile now deals {was - dummy.Health.Amount:0}");
        Host.Run(4f);

        BloodSacrificeSpell blood = Equip<BloodSacrificeSpell>(scene, 1);
        dummy.transform.position = origin + right * 2f;
        Reset(player, origin, dummy);
        hp = player.Health.Amount;
        was = dummy.Health.Amount;
        Hold(Mouse.current.rightButton, 0.05f);
        Host.Run(0.2f);
        int orbitals = player.Orbitals.AllOrbitals.Count;
        Host.Run(3f);
        Debug.Log($"[spells] Blood Sacrifice pays health {hp:0} -> {player.Health.Amount:0} for {orbitals} orbitals; in 3 s they strike the dummy {(was - dummy.Health.Amount) / 10:0} times, and {orbitals - player.Orbitals.AllOrbitals.Count} of them are used up after {blood.HitCount.Value + 1} hits each");
        Object.Destroy(dummy.gameObject);
        Host.Run(0.1f);
    }

    /// <summary>Takes a spell-upgrade reward for the spell and clicks the choice whose upgrade the test picks.</summary>
    public static string TakeUpgrade(GameScene scene, Spell spell, System.Func<SpellUpgrade, bool> pick, int seed, params SpellUpgrade[] offer)
    {
        Player player = scene.Player;
        var (upgrades, spells) = ShopItemManager.InitializeSpellUpgrades();
        if (offer.Length > 0) upgrades = offer.ToList();
        SpellUpgradeReward reward = ShopItemManager.InitializeSpellUpgrade(scene.SpellUpgradeTemplate, upgrades, new System.Collections.Generic.List<Spell> { spell }, scene.ShopItemManager.transform, new XRandom(seed));
        player.StartCoroutine(reward.GetComponent<ShopItem>().OnPurchase(player.Interact));
        Host.Run(0.3f);
        var buttons = scene.SpellUpgradeSelector.ButtonRoot.GetComponentsInChildren<SpellUpgradeSelectorButtonUI>();
        string shown = string.Join(" | ", buttons.Select(b => b.NameText.text));
        HostUI.Click((buttons.FirstOrDefault(b => pick(b.SpellUpgrade)) ?? buttons[0]).gameObject);
        Host.Run(0.3f);
        return shown;
    }

    static void Upgrades(GameScene scene, Vector3 origin, int seed)
    {
        Player player = scene.Player;
        ProjectileSpell missile = (ProjectileSpell)player.Spells.Spells[0].Spell;
        Entity dummy = Dummy(origin + Vector3.right * 6f);
        Entity back = Dummy(origin + Vector3.left * 6f);
        Reset(player, origin, dummy);
        SpellUpgrade first = null;
        string shown = TakeUpgrade(scene, missile, u => (first = u) != null, seed);
        Debug.Log($"[spells] a spell-upgrade reward for Magic Missile offers: {shown}; the first is taken: {first.Name} level {first.Level}");
        DamageSpellUpgrade damage = missile.GetComponent<DamageSpellUpgrade>();
        float before = missile.Stats.Damage.Value;
        TakeUpgrade(scene, missile, u => u == damage, seed, damage);
        Hold(Mouse.current.leftButton, 0.1f);
        Host.Run(0.6f);
        Debug.Log($"[spells] the damage upgrade taken from another: Damage level {missile.Stats.Damage.Level}, {before} -> {missile.Stats.Damage.Value}; one missile now deals {500 - dummy.Health.Amount:0}");

        FireBackwardsSpellUpgrade backwards = missile.GetComponent<FireBackwardsSpellUpgrade>();
        TakeUpgrade(scene, missile, u => u == backwards, seed, backwards);
        Reset(player, origin, dummy);
        back.Health.Amount = back.Health.Max;
        Hold(Mouse.current.leftButton, 0.1f);
        Host.Run(0.6f);
        Debug.Log($"[spells] Fire Backwards chosen (level {backwards.Level}): firing ahead also hits the dummy behind: ahead {Hp(dummy)}, behind {Hp(back)}");
        Object.Destroy(dummy.gameObject);
        Object.Destroy(back.gameObject);
        Host.Run(0.1f);
    }
}
