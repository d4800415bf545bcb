// Bosses and the survival arena as the scene and their prefabs hold them: the boss health bar and the
// announcement banner under the UI root; the Boss 2 prefab (a root holding the health that its melee and
// ranged shades share) and the Boss 3 prefab (body, head, suck particles, stolen icon, meteors and the
// enemies it calls in); a boss level at the end of each section (Boss 2 ends the first, Boss 3 the
// second); and the arena on the survival music's object, with its UI and three short spawn phases.
using System.Collections.Generic;
using DefaultNamespace;
using UnityEngine;
using UnityEngine.UI;

public partial class GameScene
{
    public AnnounceUI Announce;
    public BossHealthUI BossHealth;
    public Boss2 Boss2Prefab;
    public Boss3 Boss3Prefab;
    public Boss1Level[] BossLevels;
    public ArenaMode Arena;

    /// <summary>
    /// 48000 × 8 sample frames at 48000 Hz gives an eight-second stereo clip. No data is written to
    /// it, so it stays silent.
    /// </summary>
    static AudioClip Track(string name) => AudioClip.Create(name, 48000 * 8, 2, 48000, false);

    /// <summary>
    /// Every clip name is built from the prefix, so "Boss 2" yields "Boss 2 Aggro", "Boss 2 Death",
    /// "Boss 2 Music" and "Boss 2 Ambience".
    /// </summary>
    static void BossSounds(Boss boss, string name)
    {
        boss.AggroSound = Silent(name + " Aggro");
        boss.DeathSoundEffect = Silent(name + " Death");
        boss.Music = Track(name + " Music");
        boss.Ambience = Track(name + " Ambience");
    }

    static Transform Effect(string name, float lifetime)
    {
        GameObject go = Host.Prefab(name);
        Lifetime(go, lifetime);
        return go.transform;
    }

    /// <summary>
    /// The order of steps matters. UIManager, RunSections (at least two), RewardPrefab,
    /// ResultsPanel, Difficulties (at least three) and the enemy pools from BuildEnemies must all
    /// exist first. BuildArena also needs SurvivalMusic from BuildAudio, because it adds the arena
    /// to that object.
    /// </summary>
    void BuildBosses()
    {
        Transform ui = UIManager.transform;
        GameObject banner = UIRoot("Announce", ui, 0f, 200f);
        banner.AddComponent<CanvasGroup>();
        banner.AddComponent<Animator>();
        Announce = banner.AddComponent<AnnounceUI>();
        Announce.AboveTitle = UIText("Above Title", banner.transform, 0f, 60f);
        Announce.MainTitle = UIText("Main Title", banner.transform);
        // The clip has a two-second length but no curves.
        Announce.AnnounceClip = new AnimationClip { name = "Announce", length = 2f };
        banner.SetActive(true);

        GameObject bar = UIRoot("Boss Health", ui, 0f, -460f);
        // The health bar starts fully transparent.
        bar.AddComponent<CanvasGroup>().alpha = 0f;
        // The slider is non-interactable, so the player cannot drag the boss's health bar.
        bar.AddComponent<Slider>().interactable = false;
        BossHealth = bar.AddComponent<BossHealthUI>();
        BossHealth.NameText = UIText("Boss Name", bar.transform, 0f, 30f);
        bar.SetActive(true);

        Boss2Prefab = UIPrefab(BuildBoss2);
        Boss3Prefab = UIPrefab(BuildBoss3);
        // Section 0 gets Boss 2 and section 1 gets Boss 3. BossLevel also stores each level on its
        // section.
        BossLevels = new[] { BossLevel(RunSections[0], Boss2Prefab), BossLevel(RunSections[1], Boss3Prefab) };
        Arena = BuildArena(ui);
    }

    Boss2 BuildBoss2()
    {
        GameObject go = Host.Prefab("Boss 2");
        go.AddComponent<Rigidbody>().isKinematic = true;
        Health health = go.AddComponent<Health>();
        // This single 600-point Health belongs to the root, and both shades' hitboxes are pointed
        // at it.
        health.Amount = health.Max = 600f;
        go.AddComponent<FlashSprite>();
        Boss2 boss = go.AddComponent<Boss2>();
        BossSounds(boss, "Boss 2");
        // The two shades start 8 units apart: melee at x = −4 and ranged at x = +4 from the boss
        // root.
        Shade("Melee Shade", Boss2ShadeMode.Melee, go, health, new Vector3(-4f, 0f, 0f));
        Shade("Ranged Shade", Boss2ShadeMode.Ranged, go, health, new Vector3(4f, 0f, 0f));
        return boss;
    }

    /// <summary>
    /// A shade: its own body, animator and the Health an Entity needs (never hit: its hitbox leads into the
    /// boss's health), a weapon trail and a melee sphere that the clip's animation events switch on and off.
    /// </summary>
    static void Shade(string name, Boss2ShadeMode mode, GameObject boss, Health shared, Vector3 position)
    {
        GameObject go = EnemyChild(name, boss, position).gameObject;
        go.layer = EnemiesLayer;
        // The shades push with VelocityChange every fixed step: this drag holds them near walking pace.
        go.AddComponent<Rigidbody>().drag = 40f;
        go.AddComponent<CapsuleCollider>().center = Vector3.up;
        Health own = go.AddComponent<Health>();
        // The shade's own Health copies the shared Max, so for Boss 2 it is 600 as well. It is
        // never reduced, because the HitBox below points elsewhere.
        own.Amount = own.Max = shared.Max;
        go.AddComponent<HitBox>().Health = shared;
        go.AddComponent<Animator>();
        Boss2Shade shade = go.AddComponent<Boss2Shade>();
        shade.Mode = mode;
        shade.HurtSoundEffect = Silent(name + " Hurt");
        shade.Look = EnemyChild("Look", go, Vector3.up);
        shade.ProjectileSource = EnemyChild("Projectile Source", go, Vector3.up);
        shade.WeaponTrail = EnemyChild("Weapon Trail", go, Vector3.up).gameObject.AddComponent<XftWeapon.XWeaponTrail>();
        // The sphere sits 1 up and 1.5 ahead of the shade, with radius 2 and damage 20. Because
        // DoDamage starts false, it hurts nothing until switched on.
        shade.MeleeDamage = EnemyChild("Melee Damage", go, new Vector3(0f, 1f, 1.5f)).gameObject.AddComponent<DamageSphere>();
        shade.MeleeDamage.Radius = 2f;
        shade.MeleeDamage.Damage = 20f;
        shade.MeleeDamage.Frequency = 0.5f;
        shade.MeleeDamage.DamageType = DamageType.Physical;
        shade.MeleeDamage.LayerMask = LayerMask.GetMask("Player");
        shade.MeleeDamage.DoDamage = false;
        shade.DesiredRange = 15f;
    }

    Boss3 BuildBoss3()
    {
        // Boss 3 gets the standard enemy parts and 2000 health. Passing a fresh list and cost 0
        // keeps it out of the prefab list that BuildEnemies turns into pools and spawn data.
        Boss3 boss = NewEnemy<Boss3>("Boss 3", 2000f, 0, new List<BaseEnemy>());
        GameObject go = boss.gameObject;
        // This is the capsule that NewEnemy added, enlarged here. A center of 2 minus half of the
        // height 4 puts its bottom at the root's ground level.
        CapsuleCollider body = go.GetComponent<CapsuleCollider>();
        body.radius = 2f;
        body.height = 4f;
        body.center = Vector3.up * 2f;
        go.AddComponent<Animator>();
        BossSounds(boss, "Boss 3");
        boss.ChargeSound = Silent("Boss 3 Charge");
        boss.ExplosionSound = Silent("Boss 3 Explosion");
        // The chain places the Body 2 up, the Head Assembly 2 above that (4 up from the root), and
        // the Head 1 forward of the assembly.
        boss.Body = EnemyChild("Body", go, Vector3.up * 2f);
        boss.HeadAssembly = EnemyChild("Head Assembly", boss.Body.gameObject, Vector3.up * 2f);
        boss.Head = EnemyChild("Head", boss.HeadAssembly.gameObject, Vector3.forward);
        // These lookups need BuildEnemies to have run. The railer slot takes the SniperEnemy
        // prefab and the tri-shooter slot takes the NovaEnemy prefab.
        boss.ShooterEnemy = EnemyPrefab<ShooterEnemy>();
        boss.RailerEnemy = EnemyPrefab<SniperEnemy>();
        boss.TriShooterEnemy = EnemyPrefab<NovaEnemy>();
        boss.NovaSphere = Effect("Nova Sphere", 0.5f);
        // Boss 3 shares the Meteor Wizard's hazard prefab rather than getting its own.
        boss.MeteorPrefab = EnemyPrefab<MeteorWizardEnemy>().MeteorPrefab;
        boss.SuckParticles = EnemyChild("Suck Particles", boss.Head.gameObject).gameObject.AddComponent<ParticleSystem>();
        GameObject icon = Host.Prefab("Stolen Icon");
        boss.SuckIcon = icon.AddComponent<SpriteRenderer>();
        icon.AddComponent<ParticleSystem>();
        icon.SetActive(false);
        // The time curve eases from 0 to 1. The height curve peaks at 1 at the midpoint and
        // returns to 0. The icon scale falls linearly from 1 to 0.25.
        boss.SuckTimeCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        boss.SuckHeightCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
        boss.SuckIconScaleCurve = AnimationCurve.Linear(0f, 1f, 1f, 0.25f);
        return boss;
    }

    /// <summary>The boss level of a section: a 10×8 ground, entrance on the left, exit on the right.</summary>
    Boss1Level BossLevel(Section section, Boss boss)
    {
        Boss1Level level = LevelObject<Boss1Level>("Boss", section);
        level.BossPrefab = boss;
        level.RewardInteractiblePrefab = RewardPrefab;
        level.SpawnRewardEffect = Effect("Boss Reward Appears", 0.5f);
        level.SpawnRewardEffect.gameObject.AddComponent<SoundEffectPlayer>().SoundEffect = Silent("Boss Reward Appears");
        level.LevelSize = new Vector2Int(10, 8);
        // 80 cells make a 10×8 grid stored row by row, with index = x + y × 10.
        level.Layout = new int[80];
        // Only the interior (x 1–8, y 1–6) is filled, leaving a ring of zeros around it. Cell
        // (1,3), index 31, gets 3; cell (8,4), index 48, gets 4; every other interior cell gets 1.
        for (int x = 1; x < 9; x++)
            for (int y = 1; y < 7; y++)
                level.Layout[x + y * 10] = x == 1 && y == 3 ? 3 : x == 8 && y == 4 ? 4 : 1;
        level.gameObject.SetActive(true);
        section.BossLevel = level;
        return level;
    }

    ArenaMode BuildArena(Transform ui)
    {
        // Only the easiest (index 0) and hardest (index 2) entries are changed; index 1 keeps its
        // value.
        Difficulties[0].ExperienceThresholdMultiplier = 0.8f;
        Difficulties[2].ExperienceThresholdMultiplier = 1.5f;

        // The arena plays the survival music from its own object, as the scene holds them together.
        ArenaMode arena = SurvivalMusic.gameObject.AddComponent<ArenaMode>();
        arena.Name = "Arena";
        arena.MusicXml = SurvivalMusicXml;
        arena.Generator = LevelGenerator;
        // The arena borrows the first run section.
        arena.PlaySection = RunSections[0];
        arena.LevelSize = new Vector2Int(12, 10);
        arena.DesiredCount = 14;
        arena.DesiredCountExpand = 20;
        arena.MaxRaises = 0;
        // The 45-second duration equals the three spawn phases below at 15 seconds each.
        arena.Duration = 45f;
        arena.ExperienceThreshold = 100;
        arena.ExperienceIncrease = 50;
        // Over curve time 0 to 1, the spawn-interval curve falls from 1 to 0.5, the enemy-count
        // curve rises from 1 to 2, and the miniboss-count curve rises from 0 to 1.
        arena.SpawnIntervalCurve = AnimationCurve.Linear(0f, 1f, 1f, 0.5f);
        arena.EnemyCountCurve = AnimationCurve.Linear(0f, 1f, 1f, 2f);
        arena.MinibossCountCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        arena.RewardInteractiblePrefab = RewardPrefab;
        // The first phase has an empty elite list and leaves EliteCount and SpawnEliteInterval at
        // their defaults. The later two phases each add one elite type.
        arena.Spawns = new[]
        {
            new ArenaModeSpawn { EnemyTypes = new BaseEnemy[] { EnemyPrefab<ChaserEnemy>() }, EliteTypes = new BaseEnemy[0], Duration = 15f, SpawnEnemyInterval = 5f, EnemyCount = 3 },
            new ArenaModeSpawn { EnemyTypes = new BaseEnemy[] { EnemyPrefab<ChaserEnemy>(), EnemyPrefab<SkullBatEnemy>() }, EliteTypes = new BaseEnemy[] { EnemyPrefab<JumperEnemy>() },
                EliteCount = 1, Duration = 15f, SpawnEnemyInterval = 5f, EnemyCount = 3, SpawnEliteInterval = 10f },
            new ArenaModeSpawn { EnemyTypes = new BaseEnemy[] { EnemyPrefab<ShooterEnemy>(), EnemyPrefab<ExploderEnemy>() }, EliteTypes = new BaseEnemy[] { EnemyPrefab<StriderEnemy>() },
                EliteCount = 1, Duration = 15f, SpawnEnemyInterval = 5f, EnemyCount = 4, SpawnEliteInterval = 10f },
        };
        arena.PostSpawnEffect = Effect("Arena Reward Appears", 0.5f);
        arena.PostSpawnEffect.gameObject.AddComponent<SoundEffectPlayer>().SoundEffect = Silent("Arena Reward Appears");
        arena.PostDespawnEffect = Effect("Arena Reward Taken", 0.5f);
        arena.LevelUpSoundEffect = Silent("Level Up");
        arena.UpgradeSelectedEffect = Silent("Upgrade Selected");
        arena.PickedSpellSound = Silent("Picked Spell");
        arena.TimerAlertSound = Silent("Timer Alert");
        arena.SuccessSound = Silent("Survived");
        arena.ResultsPanelUI = ResultsPanel;

        GameObject go = UIRoot("Arena", ui);
        Transform t = go.transform;
        arena.CanvasGroup = go.AddComponent<CanvasGroup>();
        // The arena UI starts hidden.
        arena.CanvasGroup.alpha = 0f;
        arena.CanvasGroupChoose = UIObject("Choose", t).AddComponent<CanvasGroup>();
        GameObject hud = UIObject("Arena HUD", t, 0f, 480f);
        hud.AddComponent<CanvasGroup>();
        arena.HUDCanvasGroupFader = hud.AddComponent<CanvasGroupFader>();
        arena.TimeLeftText = UIText("Time Left", hud.transform);
        arena.LevelText = UIText("Level", hud.transform, -300f);
        arena.LevelProgressText = UIText("Level Progress", hud.transform, 300f);
        arena.CurrentLevelText = UIText("Current Level", hud.transform, -300f, -30f);
        arena.ExperienceSlider = UIObject("Experience", hud.transform, 0f, -40f).AddComponent<Slider>();
        GameObject levelUp = UIObject("Level Up", t);
        levelUp.AddComponent<CanvasGroup>();
        arena.LevelUpCanvasGroupFader = levelUp.AddComponent<CanvasGroupFader>();
        arena.NameText = UIText("Name", levelUp.transform, 0f, 200f);
        arena.DescriptionText = UIText("Description", levelUp.transform, 0f, 150f);
        // There are three offers, spaced 300 apart: i = 0 sits at x = −300, i = 1 at 0 and i = 2
        // at 300.
        arena.Buttons = new Button[3];
        for (int i = 0; i < 3; i++)
        {
            GameObject offer = UIObject("Offer " + (i + 1), levelUp.transform, -300f + 300f * i, 0f);
            UIObject("Icon", offer.transform).AddComponent<Image>();
            UIObject("Border", offer.transform).AddComponent<Image>();
            arena.Buttons[i] = offer.AddComponent<Button>();
        }
        go.SetActive(true);
        return arena;
    }
}
