/*
 * Draws a small camera-facing health bar for one Health, merges consecutive hits into one pulsing
 * damage number and shows healing as green floating text. Start wires up the health, death and
 * status-list events. The handlers update the running damage total and a dictionary of status
 * icons. Update animates the bar, fades the number and hands each finished total to
 * FloatingTextManager.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Linq;
using TELDAVIK.Data;

public class MiniHealthBarUI : MonoBehaviour
{
    public Health Health;
    public Transform Background;
    public Transform StatusIconRoot;
    public SpriteRenderer Bar;
    public TextMeshPro DamageText;
    public bool ForceNumbers;
    
    private float scale;
    private Camera camera;

    float damageDone;
    float lastDamage;

    /// <summary>
    /// The key checks in both handlers make repeated add or remove events for the same effect
    /// harmless.
    /// </summary>
    Dictionary<StatusEffect, SpriteRenderer> statusIcons = new Dictionary<StatusEffect, SpriteRenderer>();

    void Start()
    {
        Health.Modified += OnHealthModified;
        Health.Died += OnDeath;
        DamageText.text = "";

        var entity = Health.GetComponent<Entity>();
        if (entity != null)
        {
            entity.StatusEffects.ItemAdded += OnStatusAdded;
            entity.StatusEffects.ItemRemoved += OnStatusRemoved;
        }
        Background.gameObject.SetActive(false);
    }

    void OnStatusAdded(ObservableList<StatusEffect> list, StatusEffect statusEffect)
    {
        if (statusIcons.ContainsKey(statusEffect))
            return;
        var sr = new GameObject(statusEffect.ToString()).AddComponent<SpriteRenderer>();
        sr.sprite = statusEffect.Icon;
        sr.transform.SetParent(StatusIconRoot);
        statusIcons.Add(statusEffect, sr);
        UpdateStatusIconLayout();
    }

    void OnStatusRemoved(ObservableList<StatusEffect> list, StatusEffect statusEffect)
    {
        if (!statusIcons.ContainsKey(statusEffect))
            return;

        Destroy(statusIcons[statusEffect].gameObject);
        statusIcons.Remove(statusEffect);
        UpdateStatusIconLayout();
    }

    void UpdateStatusIconLayout()
    {
        var icons = statusIcons.Values.ToArray();
        for (int i = 0; i < icons.Length; i++)
        {
            // Icons sit 0.25 units apart in dictionary order, so the third one is at x = 0.5.
            icons[i].transform.localPosition = Vector3.right * i * .25f;
        }
    }

    private void OnDeath(Health health, DamageInfo damageInfo)
    {
        // Flushes a total still pending at death, since Update returns early once the entity is
        // dead unless ForceNumbers is set.
        if (damageDone > 0)
        {
            Singleton<FloatingTextManager>.Instance.ShowText(Health.transform.position, Mathf.RoundToInt(damageDone).ToString());
        }
    }

    void OnHealthModified(Health health, DamageInfo damageInfo)
    {
        // With damage numbers turned off, hits are ignored, but healing still reaches the branch
        // below.
        if (!ForceNumbers && !Singleton<Settings>.Instance.QualityDamageNumbers.Value && damageInfo.Delta < 0)
            return;
        
        if (damageInfo.Delta < 0)
        {
            damageDone += -damageInfo.Delta;
            DamageText.text = Mathf.RoundToInt(damageDone).ToString();
            lastDamage = Time.time;

            // Enlarged to 3 here and eased back to 1 in Update, giving each hit a pop.
            DamageText.transform.localScale = Vector3.one * 3;
        }
        else if (damageInfo.Delta > 0)
        {
            Singleton<FloatingTextManager>.Instance.ShowText(health.transform.position,
                 $"+{Mathf.RoundToInt(damageInfo.Delta)}", default, ColorUtils.Green);
        }
    }

    void Update()
    {
        bool show = Health.Amount < Health.Max && Health.IsAlive;

        if (!show && !ForceNumbers)
            return;
        
        // Inverting the parent's world scale keeps the bar's own size fixed; a parent at scale 2
        // gives 0.5.
        transform.localScale = new Vector3(1 / transform.parent.lossyScale.x, 1 / transform.parent.lossyScale.y, 1 / transform.parent.lossyScale.z);
        if (show && camera == null)
            camera = Camera.main;

        if (Background.gameObject.activeSelf != show)
            Background.gameObject.SetActive(show);
        
        // Eases the displayed fraction toward Amount/Max; at 100 fps the factor is 0.01 * 10,
        // closing a tenth of the gap each frame.
        scale = Mathf.Lerp(scale, Health.Amount / Health.Max, Time.deltaTime * 10);
        Bar.size = new Vector2(scale, Bar.size.y);
        
        if (show && camera != null)
            transform.rotation = camera.transform.rotation;
        
        DamageText.transform.localScale = Vector3.Lerp( DamageText.transform.localScale, Vector3.one, Time.deltaTime * 10 );

        // Once TimeUtils.Since reports more than 1 since the last hit, the accumulated total is
        // sent once as floating text and reset to 0, while the local number fades out.
        if (!show || TimeUtils.Since(lastDamage) > 1)
        {
            DamageText.color = Color.Lerp( DamageText.color, Color.clear, Time.deltaTime * 5 );
            if (damageDone != 0)
                Singleton<FloatingTextManager>.Instance.ShowText(Health.transform.position, Mathf.RoundToInt(damageDone).ToString());
            damageDone = 0;
        }
        else
            DamageText.color = Color.white;

        foreach (var kvp in statusIcons)
        {
            var effect = kvp.Key;
            var sr = kvp.Value;
            // Icons blink when the effect is nearly over: below 12.5% of its duration they toggle
            // every 0.05 s, and below 25% every 0.1 s.
            if (effect.TimeLeft < effect.Duration * .125f)
            {
                sr.enabled = Time.time % .1f < .05f;
            }
            else if (effect.TimeLeft < effect.Duration * .25f)
            {
                sr.enabled = Time.time % .2f < .1f;
            }
        }
    }
}
