/*
 * Pays the player currency for damage taken. After each health change, a Modified handler turns
 * the health lost into currency at the level-scaled CurrencyPerHP rate. It subscribes on the first
 * apply, and Remove undoes that.
 */
using System.Collections.Generic;
using Extensions;
using UnityEngine;

public class HeartOfGoldBlessing : Blessing
{
    public LevelStat<float> CurrencyPerHP;

    public override int Level
    {
        get
        {
            return CurrencyPerHP.Level;
        }
        protected set
        {
            CurrencyPerHP.Level = value;
        }
    }

    public override int MaxLevel => CurrencyPerHP.MaxLevel;

    public override void Apply(Player player, bool first)
    {
        base.Apply(player, first);
        if (first)
        {
            player.Health.Modified += OnPlayerHealthModified;
        }
    }

    private void OnPlayerHealthModified(Health health, DamageInfo damageInfo)
    {
        if (!(damageInfo.Delta >= 0f))
        {
            // Negates the delta and rounds to whole currency; e.g. 7 damage at 1.5 per HP gives
            // 10.5, which Mathf.RoundToInt rounds to the even 10.
            int amount = Mathf.RoundToInt((0f - damageInfo.Delta) * CurrencyPerHP.Value);
            this.Player.Currency.Modify(amount);
        }
    }

    public override void Remove(Player player)
    {
        base.Remove(player);
        player.Health.Modified -= OnPlayerHealthModified;
    }

    public override List<StatInfo> GetSpellStatInfos()
    {
        List<StatInfo> list = new List<StatInfo>();
        list.Add(SpellStats.GetStatInfo("statinfo_blessing_heart_of_gold_currency_per_hp", CurrencyPerHP));
        return list;
    }
}
