using UnityEngine;

/// <summary>
/// A level exit placed by the generator; it shows the icon of the route option it leads to, and its
/// trigger reports the player walking through.
/// </summary>
public class ExitInteractible : Interactible
{
	public Animator ParentAnimator;
	public TriggerRelay ExitTrigger;
	public SpriteRenderer OptionIcon;

	public LevelOption Option { get; private set; }

	public void Initialize(LevelOption option)
	{
		Option = option;
		if (OptionIcon != null)
		{
			OptionIcon.sprite = option.Level != null ? option.Level.Icon : Singleton<IconManager>.Instance.GetIcon(option.ShopLevelType);
		}
	}
}
