// Blessings as the scene holds them: one object per blessing under the ShopItemManager (the blessing,
// its ShopItem and plain level tables), bought or rewarded as the shop items they are.
using System.Linq;
using UnityEngine;

public partial class GameScene
{
    /// <summary>
    /// Filled only at the end of BuildBlessings, from every Blessing under the ShopItemManager,
    /// including inactive ones, so it is null until that method has run.
    /// </summary>
    public Blessing[] BlessingPrefabs;

    /// <summary>
    /// OfType&lt;T&gt; also matches subclasses of T, so this returns the first assignable blessing
    /// in child order. First throws if none matches, and OfType throws on a null array if
    /// BuildBlessings has not run yet.
    /// </summary>
    public T BlessingPrefab<T>() where T : Blessing => BlessingPrefabs.OfType<T>().First();

    /// <summary>
    /// The object is named after the type with "Blessing" removed, so GoldMagnetBlessing becomes
    /// "GoldMagnet", and it is parented under the ShopItemManager. No call in BuildBlessings passes
    /// a cost, so every blessing gets the default BaseCost of 150.
    /// </summary>
    T Blessing<T>(int cost = 150) where T : Blessing
    {
        GameObject go = Object(typeof(T).Name.Replace("Blessing", ""), ShopItemManager.transform);
        T blessing = go.AddComponent<T>();
        ShopItem item = go.AddComponent<ShopItem>();
        item.Type = ShopItemType.Blessing;
        item.Icon = BlankSprite();
        item.BaseCost = cost;
        return blessing;
    }

    /// <summary>
    /// Needs ShopItemManager, PlayerProjectiles and RewardPrefab-era helpers such as OrbitalPrefab
    /// and SpherePrefab to exist already. Most tables get three values; ExtraLife gets two.
    /// </summary>
    void BuildBlessings()
    {
        Levels(Blessing<ExtraLifeBlessing>().ReviveHealth, 30f, 50f);
        Levels(Blessing<GoldMagnetBlessing>().AddRadius, 2f, 4f, 6f);
        GoldenShieldBlessing shield = Blessing<GoldenShieldBlessing>();
        Levels(shield.DamageReduction, 0.3f, 0.4f, 0.5f);
        // The shield carries this CurrencyCost of 10 on top of its ShopItem BaseCost of 150.
        shield.CurrencyCost = 10;
        Levels(Blessing<GoodHeartBlessing>().Multiplier, 1.5f, 2f, 2.5f);
        HasteOnKillBlessing haste = Blessing<HasteOnKillBlessing>();
        Levels(haste.Duration, 3f, 4f, 5f);
        haste.BuffEffect = Host.Prefab("Haste Buff").transform;
        Levels(Blessing<HeartOfGoldBlessing>().CurrencyPerHP, 2f, 3f, 4f);
        Levels(Blessing<LazyHealBlessing>().HealPerSecond, 2f, 3f, 4f);
        Levels(Blessing<LowHealthMoreDamageBlessing>().Multiplier, 1.5f, 1.75f, 2f);
        // Unlike the other multipliers, this table shrinks from level to level: 0.75, then 0.6,
        // then 0.5.
        Levels(Blessing<LowHealthMoreHasteBlessing>().Multiplier, 0.75f, 0.6f, 0.5f);
        Levels(Blessing<MaxHPBlessing>().Amount, 20f, 40f, 60f);
        Levels(Blessing<MoneyBagsBlessing>().AddLimit, 500, 1000, 1500);
        Levels(Blessing<MoreHPDropsBlessing>().AddChance, 0.05f, 0.1f, 0.15f);
        Levels(Blessing<MovementSpeedBlessing>().Speed, 1.1f, 1.2f, 1.3f);
        NovaOnHurtBlessing novaOnHurt = Blessing<NovaOnHurtBlessing>();
        Levels(novaOnHurt.Count, 6, 8, 10);
        novaOnHurt.ProjectilePool = PlayerProjectiles;
        novaOnHurt.SoundEffect = Silent("Nova On Hurt");
        NovaOnKillChilledBlessing novaOnKill = Blessing<NovaOnKillChilledBlessing>();
        Levels(novaOnKill.ProjectileCount, 4, 6, 8);
        novaOnKill.ProjectilePool = PlayerProjectiles;
        OrbitalBlessing orbital = Blessing<OrbitalBlessing>();
        Levels(orbital.MaxCount, 1, 2, 3);
        Levels(orbital.SpawnInterval, 3f, 2.5f, 2f);
        orbital.OrbitalPrefab = OrbitalPrefab();
        orbital.OrbitalPrefab.RemoveOnDidDamage = true;
        Levels(Blessing<OrbitalDefenseBlessing>().DamageReductionPerOrbital, 0.05f, 0.1f, 0.15f);
        Levels(Blessing<OrbitalRadiusBlessing>().AddRadius, 0.5f, 1f, 1.5f);
        SpawnOnKillBlessing spawnOnKill = Blessing<SpawnOnKillBlessing>();
        Levels(spawnOnKill.Chance, 0.25f, 0.5f, 0.75f);
        spawnOnKill.Prefab = SpherePrefab("Kill Blast", 3f, 20f, 0.3f);
        Levels(Blessing<StatusSeekerBlessing>().DamageMultiplier, 0.1f, 0.2f, 0.3f);
        Levels(Blessing<SwoleBlessing>().SwoleMultiplier, 1.2f, 1.35f, 1.5f);

        // The search includes inactive children, so it finds every blessing before any has been
        // activated.
        BlessingPrefabs = ShopItemManager.GetComponentsInChildren<Blessing>(true);
        foreach (Blessing blessing in BlessingPrefabs)
            blessing.gameObject.SetActive(true);
        // This search skips inactive children, so it must run after the activation loop above. Its
        // list also picks up any other active ShopItem under the ShopItemManager.
        ShopItemManager.Items = ShopItemManager.GetComponentsInChildren<ShopItem>().ToList();
    }
}
