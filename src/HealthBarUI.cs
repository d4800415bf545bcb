/*
 * Shows health as a row of hearts plus an "Amount / Max" label. Each heart stands for HeartWorth
 * health. Displayed health eases toward the real amount, and that eased value sets each heart's
 * fill, visibility, beat size and beat rate. The label is refreshed only when Health raises
 * Modified.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class HealthBarUI : MonoBehaviour
{
    public Health Health;
    public TextMeshProUGUI HealthText;
    
    [Header("Hearts")]
    public Sprite[] HeartFrames;
    public float HeartFrameRate = 5f;
    /// <summary>
    /// The heart count is Max / HeartWorth, rounded. For example, a Max of 100 with a worth of 20
    /// gives 5 hearts.
    /// </summary>
    public float HeartWorth = 20f;
    public float HeartWidth = 5f;       
    public float HeartBeatScaleMin = 2f;
    public float HeartBeatScaleMax = 1.2f;
    public float HeartBeatFrequencyMin = 5;
    public float HeartBeatFrequencyMax = 5;
    public float HeartBeatFrequencyOverItems = 10;
    public HeartUI HeartPrefab;
    public Transform HeartRoot;
    public AnimationCurve HeartBeatCurve;
	private float health;
	private float lastChange;
	
    
    private ChildCountInstantiator<HeartUI> hearts;
    
    private void Start()
    {
        Health.Modified += OnModified;

        hearts = new ChildCountInstantiator<HeartUI>(HeartPrefab, HeartRoot);
        // The prefab is hidden so that only the spawned copies show. Copies are activated when the
        // count changes.
        HeartPrefab.gameObject.SetActive(false);
        
        UpdateUI();
    }

    private float age = 0;
    private void Update()
    {
        health = Mathf.Lerp(health, Health.Amount, Time.deltaTime * 10);

        if (hearts.UpdateChildCount(Mathf.RoundToInt(Health.Max / HeartWorth)))
        {
            for (int i = 0; i < hearts.Items.Count; i++)
            {
                // Moving each item to first sibling in turn reverses the order. Item 0 ends up as
                // the last sibling and is drawn over the others.
                hearts.Items[i].transform.SetAsFirstSibling();
                hearts.Items[i].gameObject.SetActive(true);
            }
        }

        float heartRate = Mathf.Lerp(HeartBeatFrequencyMin, HeartBeatFrequencyMax, health / Health.Max);
        // At half health with the default values, the beat scale is Lerp(2, 1.2, 0.5) = 1.6.
        float heartScale = Mathf.Lerp(HeartBeatScaleMin, HeartBeatScaleMax, health / Health.Max);

        age += Time.deltaTime * heartRate;
        
        for (int i = 0; i < hearts.Items.Count; i++)
        {
            float heartThreshold = i * HeartWorth;
            float nextHeartThreshold = (i + 1f) * HeartWorth;
            var heartUI = hearts.Items[i];
            
            // Only hearts that still hold health beat. Each one reads the curve
            // HeartBeatFrequencyOverItems further along, so the beats ripple across the row.
            float beat = Health.IsAlive && health > heartThreshold ? HeartBeatCurve.Evaluate(age + HeartBeatFrequencyOverItems * i) * heartScale : 0;
            
            float baseScale = 1.5f;
            heartUI.transform.localScale = Vector3.one * (baseScale + beat);
            // Hearts slide toward evenly spaced slots. A beat widens the spacing by three quarters
            // of its extra scale.
            heartUI.transform.localPosition = Vector3.Lerp(heartUI.transform.localPosition, Vector3.right * i * HeartWidth * (baseScale + beat * 0.75f), Time.deltaTime * 15f);
            
            heartUI.Graphic.sprite = HeartFrames[Mathf.FloorToInt((1 + beat) * HeartFrameRate) % HeartFrames.Length];

            // A heart is full once health reaches the next heart's threshold; otherwise its share
            // is clamped to between 0.25 and 1. With 50 health and a worth of 20, heart 2
            // (threshold 40) fills (50 − 40) / 20 = 0.5.
            float fillPerc = health >= nextHeartThreshold
                ? 1f
                : Mathf.Clamp((health - heartThreshold) / HeartWorth, 0.25f, 1f);
            // round the fillPerc to a precision of a whole pixel.
            fillPerc = Mathf.Round(fillPerc * heartUI.Graphic.rectTransform.sizeDelta.x) / heartUI.Graphic.rectTransform.sizeDelta.x;

            if (!Health.IsAlive)
            {
                fillPerc = 0;
            }
            // A heart whose threshold is at or above health is hidden entirely. That is why the
            // 0.25 floor only shows on the partly filled heart.
            heartUI.Graphic.enabled = health > 0f && health > heartThreshold;
            heartUI.Graphic.fillAmount = fillPerc;
        }
    }

    private void UpdateUI()
    {
        HealthText.text = $"{Health.Amount} / {Health.Max}";
    }

    private void OnModified(Health health, DamageInfo damageInfo)
    {
        UpdateUI();
        lastChange = Time.time;
    }
}
