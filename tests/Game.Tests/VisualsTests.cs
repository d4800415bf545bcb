using System.Linq;
using UnityEngine;
using UnityEngine.VFX;
using UnityEngine.VFX.Utility;
using Xunit;

/// <summary>The game scene as built; the walker and the decor are instantiated from their placeholder prefabs.</summary>
public class VisualsTests : WorldTest
{
    readonly GameScene scene;

    public VisualsTests() => scene = GameScene.Build();

    class Bindable : ICustomVFXBindable
    {
        public Vector3 Position { get; set; }
        public Vector3 Velocity { get; set; }
        public Vector3 Direction { get; set; }
        public Color VFXColor { get; set; }
        public float VFXRadius { get; set; }
        public bool Enabled { get; set; } = true;
    }

    static Texture2D Map(VisualEffect effect) => (Texture2D)effect.GetTexture((ExposedProperty)"AttributeMap");

    static int Count(VisualEffect effect) => effect.GetInt((ExposedProperty)"ItemCount");

    static T Part<T>(GameObject root) where T : Component => root.GetComponentInChildren<T>();

    [Fact]
    public void TheWalkerStepsItsLegsInTurnOntoTheGroundTrailsItsAntennaAndBindsItsShadow()
    {
        GameObject walker = Object.Instantiate(scene.WalkerPrefab, new Vector3(0f, 0f, 5f), Quaternion.identity);
        IKLeg[] legs = walker.GetComponentsInChildren<IKLeg>();
        DampedChain chain = Part<DampedChain>(walker);
        Host.Run(0.2f);
        bool together = false;
        float trail = 0f;
        for (int frame = 0; frame < 60; frame++)
        {
            walker.transform.position += Vector3.right * 0.05f;
            Host.Frame();
            together |= legs.All(l => l.IsMoving && l.MoveProgress <= 0.5f);
            trail = Mathf.Max(trail, chain.transform.position.x - chain.Transforms[2].position.x);
        }
        Host.Run(1f);

        Assert.False(together);
        Assert.All(legs, l =>
        {
            Assert.True(Vector3.Distance(l.IKTarget.position, l.DesiredPosition.position) <= l.AllowedDistance);
            Assert.Equal(0f, l.IKTarget.position.y, 2);
        });
        Assert.True(trail > 0.1f);
        Assert.Equal(0f, chain.transform.position.x - chain.Transforms[2].position.x, 2);
        Assert.NotEqual(Vector3.one, Part<WobbleWalk>(walker).transform.localScale);

        VisualEffect shadows = scene.GroundShadowManager.VisualEffect;
        Assert.Equal(2, Count(shadows));
        Color packed = Map(shadows).GetPixel(1, 0);
        Assert.Equal(walker.transform.position, new Vector3(packed.r, packed.g, packed.b));
        Object.Destroy(walker);
        Host.Frame();
        Host.Frame();
        Assert.Equal(1, Count(shadows));
    }

    [Fact]
    public void TheTrailsBinderPacksPositionVelocityColourAndDirectionWithRadiusPerTargetAndDropsDisabledOnes()
    {
        VisualEffect trails = scene.EffectsManager.ProjectileTrails;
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

        a.Enabled = false;
        Host.Frame();
        Assert.Equal(1, Count(trails));
        Assert.Equal(new Color(7, 8, 9, 0), Map(trails).GetPixel(0, 0));
        scene.EffectsManager.RemoveProjectile(b);
        Host.Frame();
        Assert.Equal(0, Count(trails));
    }

    [Fact]
    public void DeathsShowOnePerFrameInArrivalOrderAndHitsOnePerFrameUntilAQuarterSecondOld()
    {
        EffectsManager effects = scene.EffectsManager;
        for (int i = 0; i < 3; i++) effects.SpawnEnemyDeath(new Vector3(i, 0f, 0f));
        for (int i = 0; i < 30; i++) effects.ProjectileHit(Vector3.zero, Vector3.up, Vector3.up, Color.white, 2f);
        for (int i = 0; i < 3; i++)
        {
            Host.Frame();
            Assert.Equal(i + 1, effects.EnemyDeathEffect.EventCount("Spawn"));
            Assert.Equal(i, effects.EnemyDeathEffect.LastEventAttribute.GetVector3("position").x);
            Assert.Equal(i + 1, effects.ProjectileHits.EventCount("Hit"));
        }
        Assert.Equal(2f, effects.ProjectileHits.LastEventAttribute.GetFloat("radius"));
        Host.Run(1f);
        Assert.Equal(3, effects.EnemyDeathEffect.EventCount("Spawn"));
        Assert.Equal(15, effects.ProjectileHits.EventCount("Hit"));
    }

    [Fact]
    public void RuneMaterialsEaseTowardTheCombatColourOverAboutASecond()
    {
        Material runes = scene.EffectsManager.RunePathMaterials.Single();
        Assert.Same(scene.LevelGenerator.GetComponent<PathLevelRunePathStep>().LinePrefab.sharedMaterial, runes);
        scene.EffectsManager.SetRuneColor(ColorUtils.Cyan);
        Host.Run(2f);
        scene.EffectsManager.SetRuneColor(ColorUtils.Pink);
        Host.Frame();
        Assert.Equal(Color.Lerp(ColorUtils.Cyan, ColorUtils.Pink, 5f / 60f).r, runes.color.r, 3);
        Host.Run(1f);
        Assert.Equal(ColorUtils.Pink.r, runes.color.r, 1);
        Assert.Equal(ColorUtils.Pink.g, runes.color.g, 1);
    }

    [Fact]
    public void BillboardsFaceAlongTheViewTheDampedOneLaggingAndALookAtTurnsGraduallyToItsTarget()
    {
        Host.Run(1f);
        GameObject decor = Object.Instantiate(scene.DecorPrefab, new Vector3(0f, 0f, 5f), Quaternion.identity);
        CameraFacing[] facing = decor.GetComponentsInChildren<CameraFacing>();
        Transform camera = Camera.main.transform;
        Transform simple = facing.Single(f => f.Simple).transform, damped = facing.Single(f => !f.Simple).transform;
        float OffTheRay() => Vector3.Angle(damped.position - camera.position, damped.forward);
        Host.Frame();
        Assert.True(Vector3.Angle(camera.forward, simple.forward) < 0.1f);
        Assert.True(OffTheRay() > 10f);
        Host.Run(1f);
        Assert.True(OffTheRay() < 0.5f);

        GameObject head = new GameObject("Head");
        InterpolatedLookAt look = head.AddComponent<InterpolatedLookAt>();
        look.Target = new GameObject("Target").transform;
        look.Target.position = Vector3.right * 5f;
        Host.Frame();
        float after = Vector3.Angle(head.transform.forward, Vector3.right);
        Assert.InRange(after, 80f, 89f);
        Host.Run(1f);
        Assert.True(Vector3.Angle(head.transform.forward, Vector3.right) < 1f);
    }

    [Fact]
    public void SinusMovementsOffsetOnlyAlongTheirAxisAroundTheStartWithinTheirAmplitudeAndStopWhenPaused()
    {
        GameObject decor = Object.Instantiate(scene.DecorPrefab, Vector3.zero, Quaternion.identity);
        Transform coin = Part<SinousMovement>(decor).transform, wisp = Part<LocalSinusMovement>(decor).transform;
        float low = 9f, high = -9f;
        for (int frame = 0; frame < 130; frame++)
        {
            Host.Frame();
            Assert.Equal(new Vector2(-2f, 0f), new Vector2(coin.localPosition.x, coin.localPosition.z));
            Assert.Equal(new Vector2(2f, 0f), new Vector2(wisp.localPosition.x, wisp.localPosition.z));
            low = Mathf.Min(low, coin.localPosition.y - 0.5f);
            high = Mathf.Max(high, coin.localPosition.y - 0.5f);
        }
        // A coin bobs 0.25 from a random phase at 3 radians a second; the wisp 0.2 from phase 2 at 2 radians a second.
        Assert.InRange(low, -0.2501f, -0.245f);
        Assert.InRange(high, 0.245f, 0.2501f);
        Assert.Equal(1f + 0.2f * Mathf.Sin(2f * 130f / 60f + 2f), wisp.localPosition.y, 3);

        scene.GameManager.Pause(decor);
        Host.Frame();
        float y = wisp.localPosition.y;
        Host.Run(0.5f);
        Assert.Equal(y, wisp.localPosition.y);
    }
}
