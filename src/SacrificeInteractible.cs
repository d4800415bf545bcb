/*
 * Runs an altar that trades maximum health for currency: each use lowers the player's max-health
 * base value by `GetHealthCost` and adds `AddCurrency`. It is refused while max health is not
 * above the cost. After each use the tooltip hides, a half-second cooldown blocks reuse, and the
 * tooltip is shown again with a fresh check.
 */
using System.Collections;
using UnityEngine;

public class SacrificeInteractible : Interactible
{
    [Header("Visuals")]
    public SpriteRenderer Icon;

    public Transform TooltipAnchor;

    bool interacting;
    public float HealthCostDivide = 2;
    public float HealthCostAdd = 10;
    public int AddCurrency = 500;


    /// <summary>
    /// Returns a constant 20 for any player; the tooltip text and `CanInteract` both read it.
    /// </summary>
    public float GetHealthCost(Player player)
    {
        return 20;
    }

    public override bool OnSelect(InteractAction interact)
    {
        var selected = base.OnSelect(interact);
        if (selected)
        {
            ShowTooltip(interact);
        }
        return selected;
    }

    public override void OnDeselect(InteractAction interact)
    {
        base.OnDeselect(interact);

        Singleton<TooltipFrameUI>.Instance.Hide(TooltipAnchor);

        Icon.transform.localScale = Vector3.one;
    }

    void ShowTooltip(InteractAction interact)
    {
        var result = CanInteract(interact);
        var isYes = result.IsYes();

        // With the constant cost this reads "-20hp".
        var healthCost = $"-{GetHealthCost(interact.Player)}hp";
        var purchasePrompt = isYes ? (Singleton<LocalizationManager>.Instance.Get("sacrifice_shop_item_prompt", false) + " " + healthCost) : Singleton<LocalizationManager>.Instance.Get("on_interact_result_" + StringUtils.ToSnakeCase(result.ToString()), false);

        Icon.transform.localScale = Vector3.one * 1.5f;

        // With the defaults the body reads "-20hp +$500", under the localized altar title.
        Singleton<TooltipFrameUI>.Instance.Show(TooltipAnchor, Singleton<LocalizationManager>.Instance.Get("shop_item_Sacrifice", false), $"{healthCost} +${AddCurrency}", purchasePrompt, isYes);
    }


    public override IEnumerator OnInteract(InteractAction interact)
    {
        if (CanInteract(interact).IsNo())
        {
            yield break;
        }

        // Set before any change so a repeated interact during the wait is refused as
        // `NoAlreadyInteracting`.
        interacting = true;

        interact.Player.Stats.MaxHealthStat.BaseValue -= GetHealthCost(interact.Player);
        // The base value alone does not change the stat; `UpdateValue` recomputes it from the new
        // base.
        interact.Player.Stats.MaxHealthStat.UpdateValue();

        interact.Player.Currency.Modify(AddCurrency);

        Singleton<TooltipFrameUI>.Instance.Hide(TooltipAnchor);

        yield return new WaitForSeconds(0.5f);
        interacting = false;
        // Rechecks after the cooldown, so a player now at 20 max health or less sees the
        // not-enough-max-health prompt instead.
        ShowTooltip(interact);
    }

    public override OnCanInteractResult CanInteract(InteractAction interact)
    {
        var cost = GetHealthCost(interact.Player);
        if (interacting)
        {
            return OnCanInteractResult.NoAlreadyInteracting;
        }
        // Uses `<=`, so a player with exactly 20 max health is refused and max health stays above
        // zero after paying.
        if (interact.Player.Health.Max <= cost)
        {
            return OnCanInteractResult.NoNotEnoughMaxHealth;
        }
        return OnCanInteractResult.YesCanInteract;
    }
}
