// Procedural animation helpers and the VFX plumbing no other part places: the GroundShadowManager (its effect
// bound through a CustomVFXBinder) with a shadow under the player, the rune line material as the EffectsManager's
// rune path material, a head that turns toward the target on the legacy enemy, and two placeholder prefabs: a
// legged walker (two grouped IK legs stepping on the ground, a wobbling body sprite, a damped antenna chain, its
// ground shadow) and decor (a parallax backdrop, a bobbing spinning coin, a hovering wisp, billboards, a lagging
// banner, a camera-stretched tree and a pool's fluid surface).
using UnityEngine;
using UnityEngine.VFX;
using UnityEngine.VFX.Utility;

public partial class GameScene
{
    public GroundShadowManager GroundShadowManager;
    public GameObject WalkerPrefab;
    public GameObject DecorPrefab;

    static Transform Piece(string name, Transform parent, Vector3 localPosition = default)
    {
        Transform child = new GameObject(name).transform;
        child.SetParent(parent, false);
        child.localPosition = localPosition;
        return child;
    }

    void BuildVisuals()
    {
        GameObject shadows = Object("GroundShadowManager");
        VisualEffect shadowEffect = shadows.AddComponent<VisualEffect>();
        VFXPropertyBinder shadowBinder = BindCustomVFX(shadowEffect);
        GroundShadowManager = shadows.AddComponent<GroundShadowManager>();
        GroundShadowManager.VisualEffect = shadowEffect;
        GroundShadowManager.VFXPropertyBinder = shadowBinder;
        shadows.SetActive(true);
        Player.gameObject.AddComponent<GroundShadow>().Radius = 0.5f;

        EffectsManager.RunePathMaterials = new[] { LevelGenerator.GetComponent<PathLevelRunePathStep>().LinePrefab.sharedMaterial };

        Host.CreatingAssets = true;
        try
        {
            Transform head = Piece("Head", LegacyEnemy.transform, Vector3.up);
            LegacyEnemy.InterpolatedLookAt = head.gameObject.AddComponent<InterpolatedLookAt>();
            WalkerPrefab = Walker();
            DecorPrefab = Decor();
        }
        finally { Host.CreatingAssets = false; }
    }

    static GameObject Walker()
    {
        var go = new GameObject("Walker");
        var legs = new IKLeg[2];
        var step = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
        for (int i = 0; i < 2; i++)
        {
            float side = i == 0 ? -0.5f : 0.5f;
            legs[i] = Piece(i == 0 ? "Leg L" : "Leg R", go.transform, new Vector3(side, 1f, 0f)).gameObject.AddComponent<IKLeg>();
            legs[i].IKTarget = Piece("Foot", legs[i].transform, Vector3.down);
            legs[i].DesiredPosition = Piece(i == 0 ? "Foot L Rest" : "Foot R Rest", go.transform, new Vector3(side, 0f, 0.2f));
            legs[i].AllowedDistance = 0.5f;
            legs[i].MoveDuration = 0.25f;
            legs[i].LiftCurve = step;
            legs[i].LiftScale = 0.3f;
            legs[i].GroundMask = LayerMask.GetMask("Ground");
            legs[i].FootStepSound = Silent("Foot Step");
            legs[i].LegGroup = legs;
        }

        Transform body = Piece("Body Sprite", go.transform, Vector3.up);
        body.gameObject.AddComponent<SpriteRenderer>().sprite = BlankSprite();
        body.gameObject.AddComponent<WobbleWalk>().Scale = 0.5f;

        // The chain's bones point along their local up, each a child of the one before.
        Transform antenna = Piece("Antenna", go.transform, new Vector3(0f, 1.5f, 0f));
        Transform bone0 = Piece("Antenna 0", antenna);
        Transform bone1 = Piece("Antenna 1", bone0, new Vector3(0f, 0.4f, 0f));
        Transform bone2 = Piece("Antenna 2", bone1, new Vector3(0f, 0.4f, 0f));
        antenna.gameObject.AddComponent<DampedChain>().Transforms = new[] { bone0, bone1, bone2 };

        go.AddComponent<GroundShadow>().Radius = 0.75f;
        return go;
    }

    static GameObject Decor()
    {
        var go = new GameObject("Decor");

        SimpleParallax backdrop = Piece("Backdrop", go.transform, new Vector3(0f, 0f, 10f)).gameObject.AddComponent<SimpleParallax>();
        backdrop.Value = 0.5f;
        backdrop.Parallax = 2f;
        backdrop.SineAmplitude = 0.2f;
        backdrop.ParallaxCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        foreach (string layer in new[] { "Far Hills", "Hills", "Trees" })
            Piece(layer, backdrop.transform).gameObject.AddComponent<SpriteRenderer>().sprite = BlankSprite();

        Transform coin = Piece("Coin", go.transform, new Vector3(-2f, 0.5f, 0f));
        coin.gameObject.AddComponent<SpriteRenderer>().sprite = BlankSprite();
        SinousMovement bob = coin.gameObject.AddComponent<SinousMovement>();
        bob.Magnitude = new Vector3(0f, 0.25f, 0f);
        bob.Frequency = 3f;
        coin.gameObject.AddComponent<RotateOverTime>();

        Piece("Wisp", go.transform, new Vector3(2f, 1f, 0f)).gameObject.AddComponent<LocalSinusMovement>();

        Transform billboard = Piece("Billboard", go.transform, new Vector3(0f, 1f, 2f));
        billboard.gameObject.AddComponent<SpriteRenderer>().sprite = BlankSprite();
        billboard.gameObject.AddComponent<CameraFacing>().Simple = true;

        Transform banner = Piece("Banner", go.transform, new Vector3(0f, 2f, -2f));
        banner.gameObject.AddComponent<SpriteRenderer>().sprite = BlankSprite();
        banner.gameObject.AddComponent<CameraFacing>();
        banner.gameObject.AddComponent<MemoryDamper>();

        Transform tree = Piece("Tree", go.transform, new Vector3(3f, 0f, 2f));
        tree.gameObject.AddComponent<SpriteRenderer>().sprite = BlankSprite();
        tree.gameObject.AddComponent<CameraStretchSprite>();

        Piece("Pool Water", go.transform, new Vector3(-3f, 0.5f, 3f)).gameObject.AddComponent<FluidSurface>();
        return go;
    }
}
