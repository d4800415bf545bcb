// Procedural animation helpers and the VFX plumbing no other part places: the GroundShadowManager (its effect
// bound through a CustomVFXBinder) with a shadow under the player, the rune line material as the EffectsManager's
// rune path material, a head that turns toward the target on the legacy enemy, a damped chain trailing from the
// player's cape, the strider's legs (two grouped IK legs stepping on the ground, its ground shadow) and a section's
// environment (a parallax backdrop, a hovering island, the fluid surface under the level).
using UnityEngine;
using UnityEngine.VFX;
using UnityEngine.VFX.Utility;

public partial class GameScene
{
    public GroundShadowManager GroundShadowManager;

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
        }
        finally { Host.CreatingAssets = false; }

        // The cape's bones hang from the cape's anchor, each a child of the one before.
        Transform cape = Player.GetComponent<PlayerAnimator>().CapeOffset;
        Transform cape0 = Piece("Cape 0", cape);
        Transform cape1 = Piece("Cape 1", cape0, new Vector3(0f, -0.3f, -0.1f));
        Transform cape2 = Piece("Cape 2", cape1, new Vector3(0f, -0.3f, -0.1f));
        cape.gameObject.AddComponent<DampedChain>().Transforms = new[] { cape0, cape1, cape2 };
    }

    /// <summary>The strider prefab's two legs, stepping in turn, and its ground shadow.</summary>
    static void StriderLegs(GameObject go)
    {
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

        go.AddComponent<GroundShadow>().Radius = 0.75f;
    }

    /// <summary>A section's environment: a parallax backdrop, a hovering island and the fluid surface under the level.</summary>
    static Transform Environment(GameObject section)
    {
        Transform environment = Child("Environment", section).transform;
        SimpleParallax backdrop = Piece("Backdrop", environment, new Vector3(0f, 0f, 10f)).gameObject.AddComponent<SimpleParallax>();
        backdrop.Value = 0.5f;
        backdrop.Parallax = 2f;
        backdrop.SineAmplitude = 0.2f;
        backdrop.ParallaxCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        foreach (string layer in new[] { "Far Hills", "Hills", "Trees" })
            Piece(layer, backdrop.transform).gameObject.AddComponent<SpriteRenderer>().sprite = BlankSprite();
        Transform island = Piece("Floating Island", environment, new Vector3(-20f, -2f, 15f));
        island.gameObject.AddComponent<SpriteRenderer>().sprite = BlankSprite();
        island.gameObject.AddComponent<LocalSinusMovement>();
        Piece("Fluid Surface", environment).gameObject.AddComponent<FluidSurface>();
        return environment;
    }
}
