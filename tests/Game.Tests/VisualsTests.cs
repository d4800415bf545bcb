/*
 * Checks the scene's procedural animation and visual-effect plumbing by reading back what
 * components write. It covers IK legs, damped chains, wobble, ground shadows, the projectile-trail
 * attribute texture, queued death and hit events, rune colour easing and level decor. Each test
 * builds a fresh scene in the constructor and moves transforms or calls effect managers directly.
 * It then advances with Host.Frame or Host.Run before inspecting transforms, textures and exposed
 * VFX properties.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.VFX;
using UnityEngine.VFX.Utility;
using Xunit;

/// <summary>The game scene as built; the strider comes from its prefab, the decor from a run's first level.</summary>
public class VisualsTests : WorldTest
{
    readonly GameScene scene;

    public VisualsTests() => scene = GameScene.Build();

    /// <summary>
    /// A bare ICustomVFXBindable, so the trails binder can be fed without a projectile. Enabled
    /// defaults to true, and other members default to zero.
    /// </summary>
    class Bindable : ICustomVFXBindable
    {
        public Vector3 Position { get; set; }
        public Vector3 Velocity { get; set; }
        public Vector3 Direction { get; set; }
        public Color VFXColor { get; set; }
        public float VFXRadius { get; set; }
        public bool Enabled { get; set; } = true;
    }

    /// <summary>
    /// Reads the exposed AttributeMap texture and ItemCount integer that the binders set on an
    /// effect.
    /// </summary>
    static Texture2D Map(VisualEffect effect) => (Texture2D)effect.GetTexture((ExposedProperty)"AttributeMap");

    static int Count(VisualEffect effect) => effect.GetInt((ExposedProperty)"ItemCount");

    /// <summary>
    /// GetComponentInChildren also searches the root itself.
    /// </summary>
    static T Part<T>(GameObject root) where T : Component => root.GetComponentInChildren<T>();

    [Fact]
    public void TheStriderStepsItsLegsInTurnWobblesAndCastsAShadowAndThePlayersCapeTrails()
    {
        StriderEnemy strider = Object.Instantiate(scene.EnemyPrefab<StriderEnemy>(), new Vector3(0f, 0f, 5f), Quaternion.identity);
        IKLeg[] legs = strider.GetComponentsInChildren<IKLeg>();
        DampedChain cape = scene.Player.GetComponentInChildren<DampedChain>();
        Host.Run(0.2f);
        bool together = false;
        float trail = 0f;
        // Over 60 frames both strider and player slide 3 units along +x. together records any
        // frame where every leg is in the first half of a step. trail records how far the cape's
        // third bone lags behind its root.
        for (int frame = 0; frame < 60; frame++)
        {
            strider.transform.position += Vector3.right * 0.05f;
            scene.Player.transform.position += Vector3.right * 0.05f;
            Host.Frame();
            together |= legs.All(l => l.IsMoving && l.MoveProgress <= 0.5f);
            trail = Mathf.Max(trail, cape.transform.position.x - cape.Transforms[2].position.x);
        }

        // The legs never all step at once, each leg target has moved past x = 1, and the cape
        // trails by more than 0.1.
        Assert.False(together);
        Assert.All(legs, l => Assert.True(l.IKTarget.position.x > 1f));
        Assert.True(trail > 0.1f);

        // A chain built on a turned root keeps its bones where they hang.
        Transform root = new GameObject("Chain").transform;
        // On a root turned 90 degrees, the lower bone must stay within 0.01 of its rest position
        // after half a second.
        root.rotation = Quaternion.Euler(0f, 90f, 0f);
        Transform[] bones = { new GameObject("Bone 0").transform, new GameObject("Bone 1").transform };
        bones[0].SetParent(root, false);
        bones[1].SetParent(root, false);
        bones[1].localPosition = new Vector3(0f, -0.3f, -0.1f);
        Vector3 rest = bones[1].position;
        root.gameObject.AddComponent<DampedChain>().Transforms = bones;
        Host.Run(0.5f);
        Assert.True(Vector3.Distance(rest, bones[1].position) < 0.01f);
        Assert.NotEqual(Vector3.one, Part<WobbleWalk>(strider.gameObject).transform.localScale);
        VisualEffect shadows = scene.GroundShadowManager.VisualEffect;
        // The player and the strider give two shadows, and two frames after the strider is
        // destroyed one remains.
        Assert.Equal(2, Count(shadows));
        Object.Destroy(strider.gameObject);
        Host.Frame();
        Host.Frame();
        Assert.Equal(1, Count(shadows));
    }

    [Fact]
    public void TheTrailsBinderPacksPositionVelocityColourAndDirectionWithRadiusPerTargetAndDropsDisabledOnes()
    {
        VisualEffect trails = scene.EffectsManager.ProjectileTrails;
        // b leaves velocity, colour, direction and radius at zero. The map gets one column per
        // target and four rows: position, velocity, colour, then direction with radius in alpha.
        var a = new Bindable { Position = new Vector3(1, 2, 3), Velocity = new Vector3(4, 5, 6), Direction = Vector3.forward, VFXColor = Color.red, VFXRadius = 0.5f };
        var b = new Bindable { Position = new Vector3(7, 8, 9) };
        scene.EffectsManager.AddProjectile(a);
        scene.EffectsManager.AddProjectile(b);
        Host.Frame();
        Texture2D map = Map(trails);
        Assert.Equal(2, Count(trails));
        Assert.Equal((2, 4), (map.width, map.height));
        Assert.Equal(new Color(1, 2, 3, 0), map.GetPixel(0, 0));
        Assert.Equal(new Color(7, 8, 9, 0), map.GetPixel(1, 0));
        Assert.Equal(new Color(4, 5, 6, 0), map.GetPixel(0, 1));
        Assert.Equal(Color.red, map.GetPixel(0, 2));
        Assert.Equal(new Color(0, 0, 1, 0.5f), map.GetPixel(0, 3));

        // A disabled target is dropped and the remaining one shifts into column 0.
        a.Enabled = false;
        Host.Frame();
        Assert.Equal(1, Count(trails));
        Assert.Equal(new Color(7, 8, 9, 0), Map(trails).GetPixel(0, 0));
        scene.EffectsManager.RemoveProjectile(b);
        Host.Frame();
        Assert.Equal(0, Count(trails));
        // Empty again, and emptied by dropping the only (disabled) target: no texture without a pixel is made.
        Host.Frame();
        scene.EffectsManager.AddProjectile(a);
        Host.Frame();
        Assert.Equal(0, Count(trails));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void DeathsShowOnePerFrameInArrivalOrderAndHitsOnePerFrameUntilAQuarterSecondOld()
    {
        EffectsManager effects = scene.EffectsManager;
        // Three deaths and thirty hits are queued in one frame. Each frame releases one of each,
        // and death x positions 0, 1, 2 confirm arrival order.
        for (int i = 0; i < 3; i++) effects.SpawnEnemyDeath(new Vector3(i, 0f, 0f));
        for (int i = 0; i < 30; i++) effects.ProjectileHit(Vector3.zero, Vector3.up, Vector3.up, Color.white, 2f);
        for (int i = 0; i < 3; i++)
        {
            Host.Frame();
            Assert.Equal(i + 1, effects.EnemyDeathEffect.EventCount("Spawn"));
            Assert.Equal(i, effects.EnemyDeathEffect.LastEventAttribute.GetVector3("position").x);
            Assert.Equal(i + 1, effects.ProjectileHits.EventCount("Hit"));
        }
        // Hits carry the passed radius of 2 and a lifespan of 1.
        Assert.Equal((2f, 1f), (effects.ProjectileHits.LastEventAttribute.GetFloat("radius"), effects.ProjectileHits.LastEventAttribute.GetFloat("lifespan")));
        Host.Run(1f);
        // After a second, every death has shown, but only 15 hits have. The rest aged past a
        // quarter second, 15 frames at 60 frames per second.
        Assert.Equal(3, effects.EnemyDeathEffect.EventCount("Spawn"));
        Assert.Equal(15, effects.ProjectileHits.EventCount("Hit"));
    }

    [Fact]
    public void RuneMaterialsEaseTowardTheCombatColourOverAboutASecond()
    {
        // One rune material, shared with the level generator's line prefab, so changing it
        // recolours the level's runes.
        Material runes = scene.EffectsManager.RunePathMaterials.Single();
        Assert.Same(scene.LevelGenerator.GetComponent<PathLevelRunePathStep>().LinePrefab.sharedMaterial, runes);
        scene.EffectsManager.SetRuneColor(ColorUtils.Cyan);
        Host.Run(2f);
        scene.EffectsManager.SetRuneColor(ColorUtils.Pink);
        Host.Frame();
        // One frame after the switch, the colour is a 5/60 lerp from cyan toward pink. About a
        // second later it is pink to one decimal place.
        Assert.Equal(Color.Lerp(ColorUtils.Cyan, ColorUtils.Pink, 5f / 60f).r, runes.color.r, 3);
        Host.Run(1f);
        Assert.Equal(ColorUtils.Pink.r, runes.color.r, 1);
        Assert.Equal(ColorUtils.Pink.g, runes.color.g, 1);
    }

    [Fact]
    public void ALevelsDecorFacesAndBobsItsEnvironmentMovesACoinSpinsAndTheLegacyEnemysHeadTurns()
    {
        // Skipping the intro lets the run start straight away. The wait gives level setup up to 15
        // seconds until the player can act.
        scene.Settings.ShowIntro.Value = false;
        scene.GameManager.StartCoroutine(scene.RunManager.StartRun(3, scene.Difficulties[1]));
        Host.RunUntil(() => scene.Player.CanAct, 15f);
        Transform camera = Camera.main.transform;
        Transform environment = scene.RunManager.CurrentLevel.Section.Environment;
        Transform[] layers = Enumerable.Range(0, 3).Select(i => Part<SimpleParallax>(environment.gameObject).transform.GetChild(i)).ToArray();
        Transform island = Part<LocalSinusMovement>(environment.gameObject).transform, icon = Part<ExitInteractible>(scene.LevelGenerator.gameObject).OptionIcon.transform;
        Transform flame = Part<MemoryDamper>(scene.LevelGenerator.gameObject).transform;
        Transform tuft = Part<CameraStretchSprite>(scene.LevelGenerator.gameObject).transform;
        Assert.True(environment.gameObject.activeInHierarchy);
        // The fluid surface sits at y = −4, parallax layers rise with their index, and the tuft is
        // stretched taller than wide. The icon faces along the camera, and the flame faces away
        // from it.
        Assert.Equal(-4f, Part<FluidSurface>(environment.gameObject).transform.position.y);
        Assert.True(layers[2].localPosition.y > layers[1].localPosition.y && layers[1].localPosition.y > 0f);
        Assert.True(tuft.localScale.y > tuft.localScale.x + 0.1f);
        Assert.True(Vector3.Angle(camera.forward, icon.forward) < 0.1f);
        Assert.True(Vector3.Angle(flame.position - camera.position, flame.forward) < 0.5f);

        scene.PickupManager.SpawnCurrency(10, scene.Player.transform.position + Vector3.forward * 6f);
        Transform coin = Object.FindObjectOfType<CurrencyPickup>().transform;
        Vector3 turned = coin.forward;
        float islandY = island.localPosition.y, iconY = icon.localPosition.y;
        // Moving the flame 6 units sideways puts it more than 2 degrees off for a frame, and it
        // turns back within half a second. The coin meanwhile turns 1 to 5 degrees per frame.
        flame.position += Vector3.right * 6f;
        Host.Frame();
        Assert.True(Vector3.Angle(flame.position - camera.position, flame.forward) > 2f);
        Assert.InRange(Vector3.Angle(turned, coin.forward), 1f, 5f);
        Host.Run(0.5f);
        Assert.NotEqual((islandY, iconY), (island.localPosition.y, icon.localPosition.y));
        Assert.True(Vector3.Angle(flame.position - camera.position, flame.forward) < 1f);

        Vector3 at = Play.GroundNear(scene.Player.transform.position, 6f);
        // The crossed direction turns the legacy enemy sideways to the player, so its head starts
        // well off target.
        Enemy legacy = Object.Instantiate(scene.LegacyEnemy, at, Quaternion.LookRotation(Vector3.Cross(scene.Player.transform.position - at, Vector3.up)));
        Transform head = legacy.InterpolatedLookAt.transform;
        float Off() => Vector3.Angle(head.forward, scene.Player.transform.position - head.position);
        Host.RunUntil(() => legacy.Target != null, 2f);
        float first = Off();
        Host.Frame();
        // Each frame closes 1 to 20 percent of the head's angle to the player, and after a second
        // it is within 5 degrees.
        Assert.InRange(Off(), first * 0.8f, first * 0.99f);
        Host.Run(1f);
        Assert.True(Off() < 5f);
    }
}
