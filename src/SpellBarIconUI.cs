/*
 * Renders one spell slot icon. Each frame it reads the composed spell's cast state to draw a
 * cooldown mask and countdown text, a pop when the spell becomes castable, a scale-up while
 * casting, and a charges bar with dividers. Its button prompt comes from the spell's position in
 * its list and is refreshed when the control scheme changes or a drag ends. Initialize must be
 * called before the first Update, since every handler reads composedSpell and spell. A tooltip
 * child is created on demand and removed on hide.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class SpellBarIconUI : MonoBehaviour
{
    [Header("Elements")]
    public Image Background;
    public Image Icon;
    public Image CooldownMask;
    public TextMeshProUGUI CooldownText;
    public TextMeshProUGUI ButtonPromptText;
    public RectTransform ChargesContainer;
    public RectTransform ChargesBar;
    public Image ChargesDividerPrefab;
    public Transform ChargesRight;

    [Header("Animation")]
    public AnimationCurve PopCurve;
    
    [Header("Charges")]
    public Image ChargeNubPrefab;
    public Transform ChargesRoot;
    
    [Header("Tooltip")]
    public SpellInfoUI TooltipPrefab;

    ComposedSpell composedSpell;
    int sellPrice => Mathf.FloorToInt(composedSpell.ShopItem.SellCost);

    Spell spell;
    bool mouseOver;

    private DragItem dragItem;
    float lastCouldCast;
    bool lastCanCast = true;

    ChildCountInstantiator<Image> chargeNubs;
    ChildCountInstantiator<Image> chargeDividers;

    public void Initialize(ComposedSpell composedSpell)
    {
        dragItem = GetComponent<DragItem>();
        spell = composedSpell.GetComponent<Spell>();
        this.composedSpell = composedSpell;
        SetupUI();
        // Removed in OnDestroy, with a guard for when the InputManager is already gone.
        Singleton<InputManager>.Instance.ControlSchemeChanged += OnControlSchemeChanged; ;
        dragItem.DragEnd += OnDragEnd;
        UpdatePrompt();
        chargeNubs = new ChildCountInstantiator<Image>(ChargeNubPrefab, ChargesRoot); 
        chargeDividers = new ChildCountInstantiator<Image>(ChargesDividerPrefab, ChargesContainer);

    }

    void OnDragEnd(DragTarget target, DragItem item)
    {
        // The prompt is recomputed 0.1 s after a drop, reading the list index at that time rather
        // than during the drag-end event.
        Invoke(nameof(UpdatePrompt), 0.1f);
    }

    void OnDestroy()
    {
        if (Singleton<InputManager>.Instance != null)
        {
            Singleton<InputManager>.Instance.ControlSchemeChanged -= OnControlSchemeChanged;
        }
    }

    void OnControlSchemeChanged(string controlScheme)
    {
        UpdatePrompt();
    }

    string prompt = "";

    public void UpdatePrompt()
    {
        if (Singleton<InputManager>.Instance == null)
        {
            return;
        }
        // Uses the 1-based list index, so the third spell in the list asks for the "Spell 3"
        // prompt.
        prompt = Singleton<InputManager>.Instance.GetButtonPrompt($"Spell {composedSpell.Spells.Spells.IndexOf(composedSpell) + 1}", "");
        // Text is rewritten only when it differs, which also re-enables the label.
        if (ButtonPromptText.text != prompt)
        {
            ButtonPromptText.enabled = true;
            ButtonPromptText.text = prompt;
        }
    }

    void Update()
    {
        
        // Scale is reset every frame and then overridden by the state handlers: 1.25 while
        // casting, or the pop curve when the spell is castable.
        transform.localScale = Vector3.one;
        switch (composedSpell.State)
        {
            case CastState.Idle:
                // UpdateCanCast runs after UpdateIdle and re-enables the mask that UpdateIdle
                // turned off, to draw the white flash.
                UpdateIdle();
                UpdateCanCast();
                break;
            case CastState.DuringCast:
                UpdateDuringCast();
                break;
            case CastState.Cooldown:
                UpdateCooldown();
                UpdateCanCast();
                break;
        }

        UpdateCharges();
    }

    void UpdateIdle()
    {
        Icon.color = Color.white;
        CooldownMask.enabled = false;
        if (CooldownText.text != "")
        {
            CooldownText.text = "";
        }
    }

    void UpdateDuringCast()
    {
        // Remaining seconds rounded to a tenth: a 2 s cast at progress 0.33 shows 1.3.
        var timeLeft = Mathf.Round(composedSpell.CurrentStateDuration * (1f - composedSpell.CurrentStateProgress) * 10) / 10;
        if (timeLeft == 0f)
        {
            CooldownText.text = "";
        }
        else if (timeLeft.ToString() != CooldownText.text)
        {
            CooldownText.text = timeLeft.ToString();
        }

        CooldownMask.enabled = true;
        CooldownMask.color = ColorUtils.Alpha(Color.cyan, 0.5f);
        // The cyan mask shrinks as the cast advances.
        CooldownMask.fillAmount = 1 - composedSpell.CurrentStateProgress;
        
        transform.localScale = Vector3.one * 1.25f;
    }

    void UpdateCanCast()
    {
        // Spell.State is the composed spell's state, so this turns true in the first Idle frame
        // after a cooldown.
        var canCast = spell.State == CastState.Idle;
        // Unusable spells are dimmed to 55 percent brightness.
        Icon.color = canCast ? Color.white : Color.white * 0.55f;
        if (canCast && !lastCanCast)
        {
            lastCouldCast = Time.time;
        }

        if (canCast)
        {
            transform.localScale = Vector3.one * PopCurve.Evaluate(TimeUtils.Since(lastCouldCast));
            CooldownMask.enabled = true;
            // The white overlay fades from full to clear over 0.2 s after the spell becomes
            // castable, while the pop curve sets the scale.
            CooldownMask.color = Color.white * Mathf.Clamp01(1f - TimeUtils.Since(lastCouldCast) * 5f);
            CooldownMask.fillAmount = 1f;
        }
        else
        {
            transform.localScale = Vector3.one;
        }

        lastCanCast = canCast;
    }

    void UpdateCharges()
    {
        // Spells whose charges stat is zero hide the whole charges bar.
        if (spell.Stats.Charges.Value == 0)
        {
            if (ChargesContainer.gameObject.activeSelf)
            {
                ChargesContainer.gameObject.SetActive(false);
            }
            return;
        }
        else
        {
            if (!ChargesContainer.gameObject.activeSelf)
                ChargesContainer.gameObject.SetActive(true);
        }

        var dividerCount = spell.Stats.Charges.Value - 1;
        // With more than seven charges, no dividers are drawn.
        if (dividerCount > 6)
        {
            dividerCount = 0;
        }

        // Dividers are repositioned only when UpdateChildCount returns true. Spacing splits the
        // distance to ChargesRight into dividerCount + 1 parts: 3 charges over 90 units put
        // dividers at 30 and 60.
        if(chargeDividers.UpdateChildCount(dividerCount))
        {
            var step = (ChargesRight.position.x - ChargesContainer.position.x) / (dividerCount+1);
            for (var i = 0; i < chargeDividers.Items.Count; i++)
            {
                var divider = chargeDividers.Items[i];
                divider.transform.position = ChargesContainer.position + Vector3.right * step * (i+1);
                divider.gameObject.SetActive(true);
            }
        }
        
        // Fill fraction is current charges over the maximum; 2 of 3 fills two thirds of the
        // container width.
        var t = ((float)spell.Charges / spell.Stats.Charges.Value);

        ChargesBar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ChargesContainer.sizeDelta.x * t);
    }

    float lastProgress = 0f;
    void UpdateCooldown()
    {
        // Skips all work while progress is unchanged since the previous call.
        if (composedSpell.CurrentStateProgress == lastProgress) { return; }
        if (composedSpell.CurrentStateProgress == 0f)
        {
            CooldownText.text = "";
            CooldownMask.fillAmount = 0f;
        }
        else
        {
            // Uses the spell's Cooldown stat: a 5 s cooldown at progress 0.5 shows 2.5, and under
            // 0.2 s the text is hidden.
            var timeLeft = (1f - composedSpell.CurrentStateProgress) * spell.Stats.Cooldown.Value;
            if (timeLeft > 0.2f)
            {
                CooldownText.text = (Mathf.Round(timeLeft * 10) / 10).ToString();
            }
            else
            {
                CooldownText.text = "";
            }
            CooldownMask.fillAmount = 1 - composedSpell.CurrentStateProgress;
        }

        lastProgress = composedSpell.CurrentStateProgress;
    }

    void SetupUI()
    {
        CooldownMask.fillAmount = 0f;
        CooldownText.text = "";
        Icon.sprite = composedSpell.Icon;
        Icon.color = Color.white;
    }

    SpellInfoUI tooltip;

    public void ShowTooltip()
    {
        mouseOver = true;
        if (tooltip == null)
        {
            // One tooltip per icon, parented to it; repeated calls only re-initialize it, and
            // SpellInfoUI itself destroys any other open tooltip.
            tooltip = Instantiate(TooltipPrefab, transform.position, Quaternion.identity, transform);
        }

        tooltip.Initialize(composedSpell);
    }

    public void HideTooltip()
    {
        mouseOver = false;
        
        
        if (tooltip != null)
        {
            // After Destroy the field compares equal to null in Unity, so the next ShowTooltip
            // builds a new one.
            Destroy(tooltip.gameObject);
        }
    }
}
