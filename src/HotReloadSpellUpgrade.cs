/*
 * Runs an active-reload minigame while the spell is recharging. A cursor follows the recharge
 * progress. A press while progress lies between MinWindow and MaxWindow restores all charges,
 * flashes the player and multiplies spell damage by SuccessDamageMultiplier for
 * SuccessDamageMultiplierDuration seconds. A press outside the window ends the attempt until the
 * next recharge. The button must be seen released first, so a press still held from casting never
 * counts.
 */
using UnityEngine;
public class HotReloadSpellUpgrade : SpellUpgrade
{
    public Transform UIRoot;
    public SpriteRenderer UIBackground;
    public SpriteRenderer UIWindow;
    public SpriteRenderer UICursor;
    public float SuccessDamageMultiplier = 2;
    public float SuccessDamageMultiplierDuration = 1;
    public float MinWindow = .4f;
    public float MaxWindow = .6f;

    /// <summary>
    /// Set whenever the button is seen up; only a fresh press after that can hit or miss the
    /// window.
    /// </summary>
    private bool hasReleasedButton = true;
    private bool failed = false;
    /// <summary>
    /// Far in the past, so the damage bonus is off at start.
    /// </summary>
    private float lastSuccess = -999;

    public override int Level { get; set; }
    public override int MaxLevel => 1;

    public override void OnEnable()
    {
        base.OnEnable();
        Spell.BeforeDamage += OnSpellBeforeDamage;
    }

    private void OnSpellBeforeDamage(DamageInfo damageInfo)
    {
        if (TimeUtils.Since(lastSuccess) < SuccessDamageMultiplierDuration)
        {
            damageInfo.Delta *= SuccessDamageMultiplier;
        }
    }

    private void LateUpdate()
    {
        if (Level == 0)
        {
            return;
        }

        if (!Spell.ButtonPressed)
        {
            hasReleasedButton = true;
        }

        UIRoot.transform.position = Spell.Player.transform.position + Vector3.up * 3;

        bool visible = Spell.State == CastState.Recharging;
        // Leaving the recharge state clears a failure and requires a new release before the next
        // attempt.
        if (!visible)
        {
            failed = false;
            hasReleasedButton = false;
        }
        if (visible && !failed)
        {
            var windowWidth = MaxWindow - MinWindow;
            // The bar spans -0.5 to 0.5 locally. With 0.4 and 0.6, the window is 0.2 wide and
            // centred at 0.4 + 0.1 - 0.5 = 0.
            UIWindow.transform.localPosition = Vector3.right * (MinWindow + windowWidth / 2 - .5f);
            UIWindow.transform.localScale = new Vector3(windowWidth, 1, 1);

            var progress = Spell.ComposedSpell.CurrentStateProgress;
            UICursor.transform.localPosition = progress * Vector3.right + Vector3.left * .5f;
            if (hasReleasedButton && Spell.ButtonPressed)
            {
                if (progress >= MinWindow && progress <= MaxWindow)
                {
                    UIBackground.color = Color.white;
                    Spell.RestoreCharges(Stats.Charges.Value);
                    hasReleasedButton = false;
                    lastSuccess = Time.time;
                    Spell.Player.GetComponent<FlashSprite>().Flash();
                }
                else
                {
                    UIBackground.color = ColorUtils.Pink;
                    failed = true;
                    // Hiding at once makes the fades below head toward clear from this frame on.
                    visible = false;
                }
            }
        }

        // Each element eases toward its target color at a rate of ten times the frame time, so the
        // white or pink set above fades instead of snapping.
        UIBackground.color = Color.Lerp(UIBackground.color, visible ? Color.black : Color.clear, Time.deltaTime * 10);
        UIWindow.color = Color.Lerp(UIWindow.color, visible ? Color.gray : Color.clear, Time.deltaTime * 10);
        UICursor.color = Color.Lerp(UICursor.color, visible ? Color.white : Color.clear, Time.deltaTime * 10);
    }
}
