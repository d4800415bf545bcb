// The blessings' part of the run from the start: take blessings as shop items and see their effects,
// level one up to its maximum, be refused with the slots full, sell one, and be revived once.
using UnityEngine;

public static class BlessingsStart
{
    static string Take(Player player, Blessing blessing)
    {
        ShopItem item = blessing.GetComponent<ShopItem>();
        OnCanInteractResult result = item.CanPurchase(player.Interact, false);
        if (result.IsYes())
        {
            player.StartCoroutine(item.OnPurchase(player.Interact));
            Host.Frame();
        }
        return $"{blessing.GetType().Name}: {result}, level {blessing.Level + 1}/{blessing.MaxLevel + 1}";
    }

    static void Hurt(Player player, float amount)
    {
        Host.Run(1.2f);
        player.HitBox.DoDamage(new DamageInfo { Delta = -amount, HitBox = player.HitBox });
    }

    public static void Run(GameScene scene, int seed)
    {
        Player player = scene.Player;
        if (!player.gameObject.activeSelf || !player.Health.IsAlive)
        {
            player.gameObject.SetActive(true);
            player.Health.Amount = player.Health.Max;
        }
        player.StartCoroutine(player.Respawn(Vector3.zero));
        Host.Run(2.5f);
        player.Currency.Modify(100 - player.Currency.Amount);

        MaxHPBlessing maxHP = scene.BlessingPrefab<MaxHPBlessing>();
        for (int i = 0; i < 4; i++)
            Debug.Log($"[blessings] {Take(player, maxHP)}; max health {player.Health.Max}");

        GoldenShieldBlessing shield = scene.BlessingPrefab<GoldenShieldBlessing>();
        Debug.Log($"[blessings] {Take(player, shield)}");
        float before = player.Health.Amount;
        Hurt(player, 10);
        Debug.Log($"[blessings] a hit of 10 with the golden shield: health {before} -> {player.Health.Amount}, gold 100 -> {player.Currency.Amount}");

        GoldMagnetBlessing magnet = scene.BlessingPrefab<GoldMagnetBlessing>();
        float radius = player.Pickup.Radius.Value;
        Debug.Log($"[blessings] {Take(player, magnet)}; coins are pulled from {radius} m -> {player.Pickup.Radius.Value} m");
        Debug.Log($"[blessings] with {player.Blessings.Count}/{player.Blessings.MaxBlessings} slots used: {Take(player, scene.BlessingPrefab<MoneyBagsBlessing>())}");

        shield.GetComponent<ShopItem>().Sell();
        before = player.Health.Amount;
        Hurt(player, 10);
        Debug.Log($"[blessings] sold the shield (gold now {player.Currency.Amount}): a hit of 10 takes health {before} -> {player.Health.Amount}");

        player.Blessings.AddSlots(2);
        NovaOnHurtBlessing nova = scene.BlessingPrefab<NovaOnHurtBlessing>();
        Debug.Log($"[blessings] {Take(player, nova)}");
        int free = scene.PlayerProjectiles.Inactive.Count;
        Hurt(player, 5);
        Debug.Log($"[blessings] hurt with nova on hurt: {free - scene.PlayerProjectiles.Inactive.Count} projectiles fly out in a ring");
        ExtraLifeBlessing extraLife = scene.BlessingPrefab<ExtraLifeBlessing>();
        Debug.Log($"[blessings] {Take(player, extraLife)}");
        Hurt(player, 999);
        Debug.Log($"[blessings] a lethal hit with an extra life: alive {player.Health.IsAlive}, health {player.Health.Amount}, extra life still held {extraLife.IsEquipped}");

    }
}
