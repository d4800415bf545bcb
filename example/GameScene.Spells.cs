// Spells as the scene holds them: one object per spell class under the ShopItemManager (ComposedSpell,
// the spell, SpellStats with plain level tables, ShopItem and its upgrades), which the shop sells and
// equipping copies, the prefabs and pools they fire, the player's default spells, the spell-upgrade
// reward template and its selector, and the layers player projectiles pass through.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.VFX;
using UnityEngine.VFX.Utility;

public partial class GameScene
{
    /// <summary>
    /// Created in BuildSpells. Every spell object, the spell-upgrade template and, later,
    /// BuildRun's heal, treasure and blessing-slot items are children of its object.
    /// </summary>
    public ShopItemManager ShopItemManager;
    /// <summary>
    /// Filled from the ShopItemManager's children once all spells exist; SpellPrefab searches it.
    /// </summary>
    public ComposedSpell[] SpellPrefabs;
    public ShopItem SpellUpgradeTemplate;
    public SpellUpgradeSelectorUI SpellUpgradeSelector;
    /// <summary>
    /// The shared 30-projectile pool for Magic Missile, Barrage, Nova and split-on-hit, also set as
    /// ObjectPoolManager.PlayerProjectiles.
    /// </summary>
    public ProjectilePool PlayerProjectiles;
    public CorpsePool CorpsePool;

    /// <summary>
    /// Asks each spell object for a T and keeps the first whose runtime type is exactly T, so a
    /// subclass of T is passed over. First throws if none matches, and SpellPrefabs must already be
    /// filled. SpellPrefab&lt;ProjectileSpell&gt;() gives Magic Missile's spell, the only one added
    /// as that exact type.
    /// </summary>
    public T SpellPrefab<T>() where T : Spell => SpellPrefabs.Select(cs => cs.GetComponent<T>()).First(s => s != null && s.GetType() == typeof(T));

    /// <summary>
    /// A straight line over time 0 to 1. Curve(1, 0) falls from 1 to 0, and Curve(1, 1) stays flat.
    /// </summary>
    static AnimationCurve Curve(float from, float to) => AnimationCurve.Linear(0f, from, 1f, to);

    /// <summary>
    /// Every stat or upgrade value that gets a table goes through here, which also makes it visible
    /// and resets Level to 0. A call with one value, such as Levels(stats.Damage, 8f), gives a
    /// single entry.
    /// </summary>
    static void Levels<T>(LevelStat<T> stat, params T[] values)
    {
        stat.Values = values;
        stat.Visible = true;
        stat.Level = 0;
    }

    /// <summary>
    /// With prefab set, the object comes from Host.Prefab; otherwise it is a new empty GameObject.
    /// SetParent with worldPositionStays false keeps its local position, rotation and scale as they
    /// were.
    /// </summary>
    static GameObject Child(string name, GameObject parent, bool prefab = false)
    {
        GameObject go = prefab ? Host.Prefab(name) : new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>
    /// The particle system is what ends the object's life. It does not loop, and with the default
    /// Destroy stop action Unity destroys the GameObject when the system stops after duration
    /// seconds. MainModule is a struct, but its setters write through to the system, so the local
    /// copy works.
    /// </summary>
    static ParticleSystem Lifetime(GameObject go, float duration, ParticleSystemStopAction stopAction = ParticleSystemStopAction.Destroy)
    {
        ParticleSystem particles = go.AddComponent<ParticleSystem>();
        ParticleSystem.MainModule main = particles.main;
        main.duration = duration;
        main.loop = false;
        main.stopAction = stopAction;
        return particles;
    }

    /// <summary>
    /// Each sphere built here hits the Enemies layer and ticks with Frequency 1 unless a caller
    /// changes it. Lifetime ends it after lifetime seconds.
    /// </summary>
    static DamageSphere SpherePrefab(string name, float radius, float damage, float lifetime)
    {
        GameObject go = Host.Prefab(name);
        DamageSphere sphere = go.AddComponent<DamageSphere>();
        sphere.Radius = radius;
        sphere.Damage = damage;
        sphere.Frequency = 1f;
        sphere.LayerMask = LayerMask.GetMask("Enemies");
        Lifetime(go, lifetime);
        return sphere;
    }

    /// <summary>
    /// The trigger collider and the VFX bindable share the same 0.25 radius. The rigidbody has
    /// gravity off, and Pierce and Bounce start at 0.
    /// </summary>
    static Projectile ProjectilePrefab(string name, float damage)
    {
        GameObject go = Host.Prefab(name);
        go.layer = LayerMask.NameToLayer("Projectiles");
        go.AddComponent<Rigidbody>().useGravity = false;
        SphereCollider collider = go.AddComponent<SphereCollider>();
        collider.isTrigger = true;
        collider.radius = 0.25f;
        CustomVFXBindable bindable = go.AddComponent<CustomVFXBindable>();
        bindable.Color = Color.cyan;
        bindable.Radius = 0.25f;
        Projectile projectile = go.AddComponent<Projectile>();
        projectile.Damage = damage;
        projectile.Pierce = 0;
        projectile.Bounce = 0;
        return projectile;
    }

    /// <summary>
    /// Each line gets its own material instance from the Line shader, named after the line, and
    /// starts disabled.
    /// </summary>
    static LineRenderer Line(string name, GameObject parent)
    {
        LineRenderer line = Child(name, parent).AddComponent<LineRenderer>();
        line.sharedMaterial = new Material(Shader.Find("Line")) { name = name };
        line.enabled = false;
        return line;
    }

    /// <summary>A spell object under the shop: ComposedSpell, the spell, SpellStats (all hidden until given levels) and its shop item.</summary>
    T Spell<T>(string name, SpellType type, int slot, int cost) where T : Spell
    {
        // ComposedSpell goes on first, then the spell, SpellStats and ShopItem on the same object.
        // Range and Radius get a single 1f entry and Multishot a single 1, still hidden, so spells
        // that never call Levels on them still hold a value.
        GameObject go = Object(name, ShopItemManager.transform);
        go.AddComponent<ComposedSpell>().PreferredSlot = slot;
        T spell = go.AddComponent<T>();
        spell.Type = type;
        SpellStats s = go.AddComponent<SpellStats>();
        s.Damage.Visible = s.AreaDamage.Visible = s.Cooldown.Visible = s.FireRate.Visible = s.Pierce.Visible = s.Bounce.Visible = s.Range.Visible = s.Radius.Visible
            = s.AreaRadius.Visible = s.Duration.Visible = s.Charges.Visible = s.RechargeTime.Visible = s.Multishot.Visible = s.Recoil.Visible = s.EnemyPushback.Visible = s.ChargeDuration.Visible = false;
        s.Range.Values = new[] { 1f };
        s.Radius.Values = new[] { 1f };
        s.Multishot.Values = new[] { 1 };
        ShopItem item = go.AddComponent<ShopItem>();
        item.Type = ShopItemType.Spell;
        item.Icon = BlankSprite();
        item.BaseCost = cost;
        return spell;
    }

    /// <summary>
    /// Physics layers come first, then the pools, the shop object and each spell. The spell objects
    /// are activated only after every one is configured, and Items is read after that activation.
    /// </summary>
    void BuildSpells()
    {
        // Projectiles get no collisions with these nine layers, itself included, so player
        // projectiles never touch each other, the player or corpses. Enemies, Ground and Walls are
        // not in the list.
        int projectiles = LayerMask.NameToLayer("Projectiles");
        foreach (string layer in new[] { "Default", "Ignore Raycast", "Water", "UI", "Player", "PlayerDash", "Projectiles", "Pickups", "Corpses" })
            Physics.IgnoreLayerCollision(projectiles, LayerMask.NameToLayer(layer));
        // A bitmask from GetMask, unlike projectiles above, which is a layer index from
        // NameToLayer.
        int enemies = LayerMask.GetMask("Enemies");
        // One silent sound shared by every spell below.
        SoundEffect sound = Silent("Spell Sound");

        // The projectile trails effect binds every live projectile through its custom binder.
        BindCustomVFX(EffectsManager.ProjectileTrails);

        // Only added when the scene has no IconManager yet; it gets three blank tier borders.
        if (UnityEngine.Object.FindObjectOfType<IconManager>() == null)
            Part<IconManager>("IconManager").UpgradeTierBorders = new[] { BlankSprite(), BlankSprite(), BlankSprite() };

        // Thirty pooled 10-damage projectiles, and ObjectPoolManager is given the same pool.
        PlayerProjectiles = Pool<ProjectilePool, Projectile>("Player Projectiles", ProjectilePrefab("Player Projectile", 10f), ObjectPoolManager.transform, 30);
        ObjectPoolManager.PlayerProjectiles = PlayerProjectiles;
        // Pulse fires its own 8-damage bolts from a 10-slot pool. When a bolt does damage, it
        // spawns a Pulse Burst with radius 1 and damage 0 that lasts 0.2 seconds, with the bolt as
        // its source.
        Projectile bolt = ProjectilePrefab("Pulse Bolt", 8f);
        SpawnOnDamageDone burst = bolt.gameObject.AddComponent<SpawnOnDamageDone>();
        burst.Prefab = SpherePrefab("Pulse Burst", 1f, 0f, 0.2f);
        burst.DamageSource = bolt;
        ProjectilePool bolts = Pool<ProjectilePool, Projectile>("Pulse Bolts", bolt, ObjectPoolManager.transform, 10);

        // Corpses sit on the Corpses layer, which Corpse Explosion searches and projectiles
        // ignore; four are pooled.
        GameObject corpse = Host.Prefab("Corpse");
        corpse.layer = LayerMask.NameToLayer("Corpses");
        corpse.AddComponent<SphereCollider>().isTrigger = true;
        corpse.AddComponent<Corpse>().SpriteRenderer = corpse.AddComponent<SpriteRenderer>();
        CorpsePool = Pool<CorpsePool, Corpse>("Corpses", corpse.GetComponent<Corpse>(), ObjectPoolManager.transform, 4);

        GameObject shop = Object("ShopItemManager");
        ShopItemManager = shop.AddComponent<ShopItemManager>();
        // Only spells and spell upgrades until BuildRun replaces this list.
        ShopItemManager.RandomPriority = new System.Collections.Generic.List<ShopItemType> { ShopItemType.Spell, ShopItemType.SpellUpgrade };

        // Magic Missile: fires while held; the stat levellers and most behaviour upgrades hang on it.
        ProjectileSpell missile = Spell<ProjectileSpell>("Magic Missile", SpellType.Primary, 0, 100);
        // Slot 0, cost 100. Most tables have three entries, for example damage 10, 14, 18 and fire
        // rate 0.25, 0.2, 0.15; enemy pushback has one.
        missile.ProjectilePool = PlayerProjectiles;
        missile.Drag = 0f;
        missile.BurstForceMin = missile.BurstForceMax = 1f;
        missile.LaunchShake = 0.1f;
        SpellStats stats = missile.GetComponent<SpellStats>();
        Levels(stats.Damage, 10f, 14f, 18f);
        Levels(stats.FireRate, 0.25f, 0.2f, 0.15f);
        Levels(stats.Range, 1f, 1.25f, 1.5f);
        // The range values 1, 1.25 and 1.5 are flagged with Multiplier.
        stats.Range.Multiplier = true;
        Levels(stats.Radius, 1f, 1.25f, 1.5f);
        Levels(stats.Pierce, 0, 1, 2);
        Levels(stats.Bounce, 0, 1, 2);
        Levels(stats.Multishot, 1, 2, 3);
        Levels(stats.EnemyPushback, 3f);
        GameObject go = missile.gameObject;
        // Eight upgrades that need no values here are added by type.
        foreach (System.Type upgrade in new[] { typeof(DamageSpellUpgrade), typeof(FireRateSpellUpgrade), typeof(RangeSpellUpgrade), typeof(RadiusSpellUpgrade),
            typeof(PierceSpellUpgrade), typeof(BouncesSpellUpgrade), typeof(FireBackwardsSpellUpgrade), typeof(MultiplyCooldownByChargeIndexSpellUpgrade) })
            go.AddComponent(upgrade);
        MultishotSpellUpgrade multishot = go.AddComponent<MultishotSpellUpgrade>();
        // The cooldown multiplier stays 1 at every level, while the damage multiplier drops from 1
        // to 0.8 to 0.7.
        Levels(multishot.CooldownMultiplier, 1f, 1f, 1f);
        Levels(multishot.DamageMultiplier, 1f, 0.8f, 0.7f);
        go.AddComponent<SplitOnHitSpellUpgrade>().ProjectilePool = PlayerProjectiles;
        ApplyBurnOnDamageSpellUpgrade burn = go.AddComponent<ApplyBurnOnDamageSpellUpgrade>();
        // The burn and chill tables start at 0, with EnablesBurn and EnablesChill set.
        Levels(burn.Damage, 0f, 3f, 5f);
        burn.EnablesBurn = true;
        ApplyColdOnDamageSpellUpgrade cold = go.AddComponent<ApplyColdOnDamageSpellUpgrade>();
        Levels(cold.Damp, 0f, 3f, 5f);
        cold.EnablesChill = true;
        Levels(go.AddComponent<LifestealSpellUpgrade>().HealPerDamage, 0f, 0.1f, 0.2f);
        Levels(go.AddComponent<DamageDistanceSpellUpgrade>().Multiplier, 1f, 1.5f, 2f);

        // Pulse: empties its charges in a burst of bolts that burst on impact.
        PulseProjectileSpell pulse = Spell<PulseProjectileSpell>("Pulse", SpellType.Primary, 0, 120);
        // Cost 120. Charges go 3, 4, 5 and recharge time 1.5, 1.2, 0.9, with a single fire rate of
        // 0.1.
        pulse.ProjectilePool = bolts;
        pulse.Drag = 0f;
        stats = pulse.GetComponent<SpellStats>();
        Levels(stats.Damage, 8f);
        Levels(stats.AreaDamage, 6f, 9f, 12f);
        Levels(stats.AreaRadius, 1f, 1.5f, 2f);
        Levels(stats.Charges, 3, 4, 5);
        Levels(stats.RechargeTime, 1.5f, 1.2f, 0.9f);
        Levels(stats.FireRate, 0.1f);
        go = pulse.gameObject;
        go.AddComponent<ChargesSpellUpgrade>();
        go.AddComponent<RechargeTimeSpellUpgrade>();
        go.AddComponent<AreaDamageSpellUpgrade>();
        go.AddComponent<AreaRadiusSpellUpgrade>();
        HotReloadSpellUpgrade hotReload = go.AddComponent<HotReloadSpellUpgrade>();
        // The hot-reload display is a Hot Reload root under the spell, with background, window and
        // cursor sprites as its children.
        hotReload.UIRoot = Child("Hot Reload", go).transform;
        hotReload.UIBackground = Child("Background", hotReload.UIRoot.gameObject).AddComponent<SpriteRenderer>();
        hotReload.UIWindow = Child("Window", hotReload.UIRoot.gameObject).AddComponent<SpriteRenderer>();
        hotReload.UICursor = Child("Cursor", hotReload.UIRoot.gameObject).AddComponent<SpriteRenderer>();

        // Barrage: holding gathers orbiting projectiles, release fires them.
        BarrageProjectileSpell barrage = Spell<BarrageProjectileSpell>("Barrage", SpellType.Secondary, 1, 120);
        // Slot 1, cost 120. Max count goes 5, 7, 9 with charge interval 0.2, 0.15, 0.1, drawing on
        // the shared player pool.
        barrage.ProjectilePool = PlayerProjectiles;
        Levels(barrage.MaxCount, 5, 7, 9);
        Levels(barrage.ChargeInterval, 0.2f, 0.15f, 0.1f);
        barrage.ProjectileCreatedSound = barrage.ProjectileLaunchedSound = sound;
        stats = barrage.GetComponent<SpellStats>();
        Levels(stats.Damage, 8f);
        Levels(stats.FireRate, 0.05f);
        Levels(stats.Cooldown, 1f);
        Levels(stats.Radius, 0.5f);
        barrage.gameObject.AddComponent<BarrageChargeRateSpellUpgrade>();
        barrage.gameObject.AddComponent<BarrageMaxCountSpellUpgrade>();

        // Boomerang: thrown on a curve, recalled by a second press, caught back.
        BoomerangSpell boomerang = Spell<BoomerangSpell>("Boomerang", SpellType.Primary, 0, 100);
        boomerang.ProjectilePrefab = BoomerangPrefab();
        // Unlike Curve, RadiusCurve runs over time 0 to 2, rising from 0 to 2.
        boomerang.RadiusCurve = AnimationCurve.Linear(0f, 0f, 2f, 2f);
        Levels(boomerang.ComboDamage, 2f);
        boomerang.ThrowSound = boomerang.RecallSound = boomerang.CatchSound = sound;
        stats = boomerang.GetComponent<SpellStats>();
        Levels(stats.Damage, 12f, 16f);
        Levels(stats.Pierce, 3);
        Levels(stats.Cooldown, 1.5f, 1f);
        boomerang.gameObject.AddComponent<CooldownSpellUpgrade>();

        // Chain Lightning: jumps from target to target, a charge back on a miss.
        ChainLightningSpell lightning = Spell<ChainLightningSpell>("Chain Lightning", SpellType.Secondary, 1, 120);
        // Targets only the Enemies mask. Jumps go 3, 4, 5, while extra damage per jump has two
        // entries, 2 and 4.
        lightning.LayerMask = enemies;
        lightning.LineRenderer = Line("Lightning", lightning.gameObject);
        lightning.FlashCurve = Curve(1f, 0f);
        lightning.CastSound = lightning.BounceSound = sound;
        lightning.Color = Color.cyan;
        Levels(lightning.Jumps, 3, 4, 5);
        Levels(lightning.ExtraDamagePerJump, 2f, 4f);
        stats = lightning.GetComponent<SpellStats>();
        Levels(stats.Damage, 10f);
        Levels(stats.Range, 10f);
        Levels(stats.FireRate, 0.3f);
        Levels(stats.Charges, 3);
        Levels(stats.RechargeTime, 1.5f);
        lightning.gameObject.AddComponent<ChainLightningJumpsSpellUpgrade>();
        lightning.gameObject.AddComponent<ChainLightningExtraDamageSpellUpgrade>();
        ChargeIndexDamageSpellUpgrade chargeIndex = lightning.gameObject.AddComponent<ChargeIndexDamageSpellUpgrade>();
        Levels(chargeIndex.FirstDamageMultiplier, 1f, 1.5f, 2f);
        Levels(chargeIndex.LastDamageMultiplier, 1f, 1.5f, 2f);

        // Beam: locks on the nearest target, damage grows while held; it chills what it hits.
        BeamSpell beam = Spell<BeamSpell>("Beam", SpellType.Primary, 0, 120);
        beam.LineRenderer = Line("Beam", beam.gameObject);
        // TargetCurve rises from 0 to 1, while HeightCurve stays at 0.
        beam.TargetCurve = Curve(0f, 1f);
        beam.HeightCurve = Curve(0f, 0f);
        beam.TargetMask = enemies;
        beam.Color = Color.magenta;
        stats = beam.GetComponent<SpellStats>();
        Levels(stats.Damage, 5f);
        Levels(stats.Range, 12f, 15f);
        Levels(stats.Duration, 3f, 4f);
        Levels(stats.Cooldown, 1f);
        beam.gameObject.AddComponent<DurationSpellUpgrade>();
        beam.gameObject.AddComponent<RangeSpellUpgrade>();
        beam.gameObject.AddComponent<ChillOnHitSpellEffect>();

        // Fire Pool: placed where the aim rests when the button is released.
        PlaceDamageSourceSpell pool = Spell<PlaceDamageSourceSpell>("Fire Pool", SpellType.Secondary, 1, 100);
        // The fire sphere has 0 base damage and reads AreaOverTime instead. It ticks every 0.25
        // instead of 1 and lives 3.5 seconds; it is the prefab the spell places on the Ground
        // mask.
        DamageSphere fire = SpherePrefab("Fire", 1f, 0f, 3.5f);
        fire.SourceStat = DamageSourceStat.AreaOverTime;
        fire.Frequency = 0.25f;
        fire.gameObject.AddComponent<Animator>();
        fire.gameObject.AddComponent<EnterStayExitAnimation>().VisualEffect = fire.gameObject.AddComponent<VisualEffect>();
        pool.DamageSourcePrefabs = fire;
        pool.GroundMask = LayerMask.GetMask("Ground");
        pool.Preview = Child("Preview", pool.gameObject);
        pool.CastSoundEffect = sound;
        stats = pool.GetComponent<SpellStats>();
        Levels(stats.AreaDamage, 20f, 30f);
        Levels(stats.Radius, 2f, 2.5f);
        Levels(stats.Duration, 3f, 4f);
        Levels(stats.Cooldown, 2f);
        pool.gameObject.AddComponent<AreaDamageSpellUpgrade>();
        pool.gameObject.AddComponent<RadiusSpellUpgrade>();

        // Corpse Explosion: every corpse around the aim point explodes.
        CorpseExplosionSpell explosion = Spell<CorpseExplosionSpell>("Corpse Explosion", SpellType.Secondary, 1, 100);
        // A blast with radius 3 and damage 30 that lasts 0.3 seconds and hits Enemies, while the
        // spell's own LayerMask below is the Corpses mask.
        explosion.DamageSourcePrefab = SpherePrefab("Corpse Blast", 3f, 30f, 0.3f);
        explosion.LayerMask = LayerMask.GetMask("Corpses");
        explosion.CastSoundEffect = sound;
        stats = explosion.GetComponent<SpellStats>();
        Levels(stats.Radius, 4f, 6f);
        Levels(stats.Cooldown, 1.5f);
        explosion.gameObject.AddComponent<RadiusSpellUpgrade>();

        // Nova: grows while held, bursts on release; a full charge adds a ring of projectiles. It chills.
        NovaSpell nova = Spell<NovaSpell>("Nova", SpellType.Secondary, 1, 120);
        // The radius curve runs from 0.2 to 1. The sphere prefab is a 0-damage Nova Sphere lasting
        // 0.5 seconds, with ApplyColdOnDamage added.
        nova.DurationToRadius = Curve(0.2f, 1f);
        nova.ProjectilePool = PlayerProjectiles;
        nova.PushbackMask = enemies;
        DamageSphere novaSphere = SpherePrefab("Nova Sphere", 1f, 0f, 0.5f);
        novaSphere.gameObject.AddComponent<ApplyColdOnDamage>();
        nova.SpherePrefab = novaSphere.transform;
        nova.PreviewCharge = Child("Preview Charge", nova.gameObject).transform;
        nova.CastSoundEffect = nova.ChargeSoundEffect = sound;
        stats = nova.GetComponent<SpellStats>();
        Levels(stats.Damage, 25f, 35f);
        Levels(stats.Radius, 4f, 5f);
        Levels(stats.ChargeDuration, 1f, 0.75f);
        Levels(stats.Cooldown, 1f);
        nova.gameObject.AddComponent<ChargeDurationSpellUpgrade>();
        nova.gameObject.AddComponent<RadiusSpellUpgrade>();

        // Rail: charged shot; releasing in the window after half the charge time supercharges it.
        RailSpell rail = Spell<RailSpell>("Rail", SpellType.Primary, 0, 120);
        // SuperWindowWidth has one entry, 0.3.
        Levels(rail.SuperWindowWidth, 0.3f);
        rail.DamagePrefab = RailPrefab();
        rail.Color = Color.cyan;
        rail.PreviewCharge = Line("Preview Charge", rail.gameObject);
        rail.PreviewWidth = Line("Preview Width", rail.gameObject);
        // Both previews are disabled lines from Line, each given four positions.
        rail.PreviewCharge.positionCount = rail.PreviewWidth.positionCount = 4;
        rail.CastSoundEffect = rail.RailChargeSound = sound;
        stats = rail.GetComponent<SpellStats>();
        Levels(stats.Damage, 30f, 40f);
        Levels(stats.ChargeDuration, 1f);
        Levels(stats.Range, 20f);
        Levels(stats.Pierce, 1);
        Levels(stats.Recoil, 1f);
        Levels(stats.Cooldown, 0.5f);
        go = rail.gameObject;
        // Second-shot count, damage-after-miss multiplier, charge range and charged damage
        // reduction start at 0, 1, 0 and 0.
        Levels(go.AddComponent<SecondShotSpellUpgrade>().Count, 0, 1, 2);
        go.AddComponent<RailTeleportSpellUpgrade>();
        Levels(go.AddComponent<DamageMultiplierAfterMissSpellUpgrade>().Multiplier, 1f, 1.5f, 2f);
        Levels(go.AddComponent<ChargeRangeSpellUpgrade>().Range, 0f, 5f, 10f);
        Levels(go.AddComponent<ChargedDamageReductionSpellUpgrade>().DamageReduction, 0f, 0.25f, 0.5f);
        go.AddComponent<FireBackwardsSpellUpgrade>();

        // Slash: a swing on press that makes its targets bleed; held past the charge time, an all-round slash.
        SlashSpell slash = Spell<SlashSpell>("Slash", SpellType.Primary, 0, 100);
        // Only the swing prefab gets bleed (Damage 2, Duration 2, Interval 0.5); the 3-radius omni
        // slash has none.
        slash.SlashPrefab = SpherePrefab("Slash Swing", 1.5f, 0f, 0.25f);
        ApplyBleedOnDamage bleed = slash.SlashPrefab.gameObject.AddComponent<ApplyBleedOnDamage>();
        bleed.Damage = 2f;
        bleed.Duration = 2f;
        bleed.Interval = 0.5f;
        slash.OmniSlashPrefab = SpherePrefab("Omni Slash", 3f, 0f, 0.3f);
        slash.ForwardSpeedCurve = Curve(1f, 0f);
        GameObject bar = Child("Charge Bar", slash.gameObject);
        // The charge bar is a SimpleProgress with background and bar sprite children; BarTransform
        // is the bar's own transform.
        slash.SimpleProgress = bar.AddComponent<SimpleProgress>();
        slash.SimpleProgress.Background = Child("Background", bar).AddComponent<SpriteRenderer>();
        slash.SimpleProgress.Bar = Child("Bar", bar).AddComponent<SpriteRenderer>();
        slash.SimpleProgress.BarTransform = slash.SimpleProgress.Bar.transform;
        slash.CastSoundEffect = slash.OmniSoundEffect = sound;
        stats = slash.GetComponent<SpellStats>();
        Levels(stats.Damage, 15f, 20f);
        Levels(stats.Charges, 3, 4);
        Levels(stats.RechargeTime, 1f);
        Levels(stats.ChargeDuration, 0.75f);
        Levels(stats.FireRate, 0.3f);
        go = slash.gameObject;
        Levels(go.AddComponent<LastSlashSpellUpgrade>().RangeMultiplier, 1f, 1.5f, 2f);
        go.AddComponent<SlashReflectsProjectiles>();
        go.AddComponent<ChargesSpellUpgrade>();
        // Multiply goes from 1 to 99.
        Levels(go.AddComponent<InfiniteChargesSpellUpgrade>().Multiply, 1f, 99f);

        // Dash: moves the player along its last movement; damage spheres along the way once upgraded.
        DashSpell dash = Spell<DashSpell>("Dash", SpellType.Utility, 2, 80);
        // Slot 2, cost 80: duration 0.2 at speed 30 with a flat speed curve, on the Ground mask
        // with Walls as the blocker mask.
        dash.Duration = 0.2f;
        dash.Speed = 30f;
        dash.SpeedCurve = Curve(1f, 1f);
        dash.DashEffect = Child("Dash Effect", dash.gameObject).AddComponent<VisualEffect>();
        dash.ParticleSystems = new[] { Child("Dash Dust", dash.gameObject).AddComponent<ParticleSystem>() };
        dash.TrailRenderers = new[] { Child("Dash Trail", dash.gameObject).AddComponent<TrailRenderer>() };
        dash.GroundMask = LayerMask.GetMask("Ground");
        dash.DashBlockerMask = LayerMask.GetMask("Walls");
        dash.CastSoundEffect = sound;
        stats = dash.GetComponent<SpellStats>();
        Levels(stats.Range, 5f, 6f, 7f);
        Levels(stats.Charges, 1);
        Levels(stats.RechargeTime, 0.75f);
        Levels(stats.Cooldown, 0.5f, 0.35f);
        DashSpawnSpellUpgrade dashSpawn = dash.gameObject.AddComponent<DashSpawnSpellUpgrade>();
        // Start and end share one Dash Blast prefab with radius 2, and the wake is a separate
        // sphere with radius 1. All three have 0 base damage, and the upgrade's Damage table is 0,
        // 10, 15.
        dashSpawn.StartEffect = dashSpawn.EndEffect = SpherePrefab("Dash Blast", 2f, 0f, 0.3f);
        dashSpawn.DuringEffect = SpherePrefab("Dash Wake", 1f, 0f, 0.3f);
        Levels(dashSpawn.Damage, 0f, 10f, 15f);
        dash.gameObject.AddComponent<CooldownSpellUpgrade>();
        dash.gameObject.AddComponent<RangeSpellUpgrade>();

        // Levitate: hovers above the ground, invulnerable, for its duration.
        LevitateSpell levitate = Spell<LevitateSpell>("Levitate", SpellType.Utility, 3, 80);
        stats = levitate.GetComponent<SpellStats>();
        Levels(stats.Duration, 2f, 3f);
        Levels(stats.Cooldown, 4f);
        levitate.gameObject.AddComponent<DurationSpellUpgrade>();

        // Berzerk: hastes the other spells and the player for its duration.
        BerzerkSpell berzerk = Spell<BerzerkSpell>("Berzerk", SpellType.Utility, 3, 100);
        Levels(berzerk.HasteMultiplier, 2f, 3f);
        berzerk.CastSoundEffect = sound;
        stats = berzerk.GetComponent<SpellStats>();
        Levels(stats.Duration, 4f);
        Levels(stats.Cooldown, 10f);
        berzerk.gameObject.AddComponent<BerzerkHasteSpellUpgrade>();

        // Slow Motion: slows time and hastes the other spells.
        SlowMotionSpell slowMotion = Spell<SlowMotionSpell>("Slow Motion", SpellType.Utility, 3, 100);
        // Time scale goes 0.5, 0.4, 0.3; haste has two entries, 0.5 and 0.4.
        Levels(slowMotion.TimeScale, 0.5f, 0.4f, 0.3f);
        Levels(slowMotion.Haste, 0.5f, 0.4f);
        slowMotion.CastSoundEffect = sound;
        stats = slowMotion.GetComponent<SpellStats>();
        Levels(stats.Duration, 3f);
        Levels(stats.Cooldown, 10f);
        slowMotion.gameObject.AddComponent<SlowMotionHasteSpellUpgrade>();
        slowMotion.gameObject.AddComponent<SlowMotionTimeScaleSpellUpgrade>();

        // Damage Multiplier: multiplies the player's damage for its duration.
        DamageMultiplierSpell multiplier = Spell<DamageMultiplierSpell>("Damage Multiplier", SpellType.Utility, 3, 100);
        Levels(multiplier.Multiplier, 2f, 2.5f, 3f);
        stats = multiplier.GetComponent<SpellStats>();
        Levels(stats.Duration, 4f);
        Levels(stats.Cooldown, 8f);
        multiplier.gameObject.AddComponent<DamageMultiplierMultiplierSpellUpgrade>();

        // Blood Sacrifice: pays health for orbitals that strike nearby enemies.
        BloodSacrificeSpell blood = Spell<BloodSacrificeSpell>("Blood Sacrifice", SpellType.Secondary, 1, 100);
        // Blood cost falls 10, 8, 6, while orb count rises 3, 4, 5 and hit count 2, 3, 4.
        Levels(blood.BloodCost, 10f, 8f, 6f);
        Levels(blood.OrbCount, 3, 4, 5);
        Levels(blood.HitCount, 2, 3, 4);
        blood.OrbitalPrefab = OrbitalPrefab();
        blood.CastSoundEffect = sound;
        Levels(blood.GetComponent<SpellStats>().Cooldown, 1f);
        blood.gameObject.AddComponent<BloodSacrificeCostSpellUpgrade>();
        blood.gameObject.AddComponent<BloodSacrificeHitCountSpellUpgrade>();
        blood.gameObject.AddComponent<BloodSacrificeOrbCountSpellUpgrade>();

        // The spell-upgrade reward template the shop copies for one owned spell.
        GameObject reward = Object("Spell Upgrade", shop.transform);
        // The template lives under the shop object like the spells, with base cost 50 and no icon
        // set here.
        SpellUpgradeTemplate = reward.AddComponent<ShopItem>();
        SpellUpgradeTemplate.Type = ShopItemType.SpellUpgrade;
        SpellUpgradeTemplate.BaseCost = 50;
        reward.AddComponent<SpellUpgradeReward>().SelectUpgradeSoundEffect = sound;

        // includeInactive true picks up the spell objects before they are activated below. The key
        // loop after it strips every "SpellUpgrade" from the type name before the snake-case
        // conversion, so FireBackwardsSpellUpgrade is converted from FireBackwards.
        SpellPrefabs = shop.GetComponentsInChildren<ComposedSpell>(true);
        // The keys the editor fills in from the type names.
        foreach (SpellUpgrade upgrade in shop.GetComponentsInChildren<SpellUpgrade>(true))
            upgrade.LocalizationKey = "spell_upgrade_" + upgrade.GetType().Name.Replace("SpellUpgrade", "").ToSnakeCase();
        foreach (ComposedSpell spell in SpellPrefabs)
            spell.gameObject.SetActive(true);
        reward.SetActive(true);
        shop.SetActive(true);
        // Without includeInactive only active ShopItems are found, so this has to follow the
        // activation above. It picks up every spell and the Spell Upgrade template, and BuildRun's
        // Item later appends to this list.
        ShopItemManager.Items = shop.GetComponentsInChildren<ShopItem>().ToList();

        // The player starts with Magic Missile and Dash, given by their ComposedSpell.
        Player.Spells.DefaultSpells = new ComposedSpell[] { missile.ComposedSpell, dash.ComposedSpell };
        BuildSpellUpgradeSelector();
    }

    static BoomerangProjectile BoomerangPrefab()
    {
        // A non-trigger sphere collider of radius 0.5 on the Projectiles layer, with gravity off
        // and drag 0.5; BendCurve falls from 600 to 0.
        GameObject go = Host.Prefab("Boomerang Projectile");
        go.layer = LayerMask.NameToLayer("Projectiles");
        Rigidbody body = go.AddComponent<Rigidbody>();
        body.useGravity = false;
        body.drag = 0.5f;
        go.AddComponent<SphereCollider>().radius = 0.5f;
        BoomerangProjectile boomerang = go.AddComponent<BoomerangProjectile>();
        boomerang.CustomVFXBindable = go.AddComponent<CustomVFXBindable>();
        boomerang.BendCurve = AnimationCurve.Linear(0f, 600f, 1f, 0f);
        boomerang.Spinnie = Child("Spinnie", go, true).transform;
        boomerang.SquashRoot = Child("Squash Root", go, true).transform;
        // The damage comes from the Edge child, a sphere of radius 1 on Enemies that ticks every
        // 0.5 with the boomerang as its source.
        DamageSphere edge = Child("Edge", go, true).AddComponent<DamageSphere>();
        edge.InitialDamageSource = boomerang;
        edge.Radius = 1f;
        edge.Frequency = 0.5f;
        edge.LayerMask = LayerMask.GetMask("Enemies");
        return boomerang;
    }

    static RailDamage RailPrefab()
    {
        // Damages Enemies and uses Walls as its block mask. WidthCurve falls from 1 to 0, and the
        // start and end effects are prefab children.
        GameObject go = Host.Prefab("Rail Damage");
        RailDamage rail = go.AddComponent<RailDamage>();
        rail.LineRenderer = go.AddComponent<LineRenderer>();
        rail.WidthCurve = Curve(1f, 0f);
        rail.DamageMask = LayerMask.GetMask("Enemies");
        rail.BlockMask = LayerMask.GetMask("Walls");
        rail.StartEffect = Child("Start Effect", go, true).AddComponent<CustomVFXBindable>();
        rail.StartEffectSphere = Child("Start Sphere", go, true).transform;
        rail.EndEffect = Child("End Effect", go, true).AddComponent<CustomVFXBindable>();
        return rail;
    }

    static Orbital OrbitalPrefab()
    {
        GameObject go = Host.Prefab("Blood Orbital");
        Orbital orbital = go.AddComponent<Orbital>();
        // RemoveOnDidDamage is off. The Strike child does 10 damage in a 0.75 radius every 0.5,
        // with the orbital as its source.
        orbital.RemoveOnDidDamage = false;
        orbital.CustomVFXBindable = go.AddComponent<CustomVFXBindable>();
        DamageSphere strike = Child("Strike", go, true).AddComponent<DamageSphere>();
        strike.InitialDamageSource = orbital;
        strike.Radius = 0.75f;
        strike.Damage = 10f;
        strike.Frequency = 0.5f;
        strike.LayerMask = LayerMask.GetMask("Enemies");
        return orbital;
    }

    /// <summary>The choice of a spell upgrade: a screen on the UI canvas with a button template.</summary>
    void BuildSpellUpgradeSelector()
    {
        // The selector starts fully transparent through its CanvasGroup. The Upgrade Button child
        // becomes ButtonPrefab and is switched off before the selector object is activated.
        GameObject go = Object("Spell Upgrade Selector", UIManager.transform);
        go.AddComponent<RectTransform>();
        go.AddComponent<CanvasGroup>().alpha = 0f;
        SpellUpgradeSelector = go.AddComponent<SpellUpgradeSelectorUI>();
        SpellUpgradeSelector.ButtonRoot = Child("Buttons", go).AddComponent<RectTransform>();
        GameObject button = Child("Upgrade Button", go);
        button.AddComponent<RectTransform>();
        SpellUpgradeSelectorButtonUI template = button.AddComponent<SpellUpgradeSelectorButtonUI>();
        template.Button = button.AddComponent<Button>();
        template.NameText = Child("Name", button).AddComponent<TextMeshProUGUI>();
        template.DescriptionText = Child("Description", button).AddComponent<TextMeshProUGUI>();
        template.Icon = Child("Icon", button).AddComponent<Image>();
        template.IconBorder = Child("Border", button).AddComponent<Image>();
        button.SetActive(false);
        SpellUpgradeSelector.ButtonPrefab = template;
        go.SetActive(true);
    }
}
