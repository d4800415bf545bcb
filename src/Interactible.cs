using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Something the player can select by walking up to it and use with the Interact button.
/// </summary>
public class Interactible : MonoBehaviour
{
	public event Action<Interactible, InteractAction> Interact;

	public virtual bool OnSelect(InteractAction interact)
	{
		return isActiveAndEnabled;
	}

	public virtual void OnDeselect(InteractAction interact)
	{
	}

	public virtual IEnumerator OnInteract(InteractAction interact)
	{
		Interact?.Invoke(this, interact);
		yield break;
	}

	public virtual OnCanInteractResult CanInteract(InteractAction interact)
	{
		return OnCanInteractResult.YesCanInteract;
	}
}
