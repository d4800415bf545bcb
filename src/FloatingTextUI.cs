using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FloatingTextUI : MonoBehaviour, IPoolObject<FloatingTextUI>
{
    public ObjectPool<FloatingTextUI> Pool { get; set; }
    
    public TextMeshPro Text;
    public SpriteRenderer Icon;
    public Animator Animator;
    private Color defaultColor;
    private void Awake()
    {
        defaultColor = Text.color;
    }
    public void Initialize(string text, Sprite icon = null, Color? color = null)
    {
        Text.text = text;
        Icon.sprite = icon;
        // Without a color the prefab's color is used, so a pooled object drops an earlier use's color.
        Text.color = color ?? defaultColor;
        // Restarts from time zero so a reused object does not resume mid-animation.
        Animator.Play("Floating Text", 0, 0);
    }
    public void Initialize()
    {
        
    }

    public void Spawn() { }

    public void Despawn() { }
    
    public void AnimDestroy()
    {
        Pool.Despawn(this);
    }
}
