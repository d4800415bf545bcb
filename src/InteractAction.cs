/*
 * Each frame it scans all colliders within Radius, triggers included, and keeps the closest one
 * with an active Interactible in its parents. Selection moves through OnDeselect and OnSelect. A
 * new press starts OnInteract as a coroutine, and interacting blocks another start until that
 * coroutine ends.
 */
using UnityEngine;

/// <summary>
/// Selects the nearest Interactible within Radius and uses it when Interact is pressed.
/// </summary>
public class InteractAction : PlayerAction
{
	public float Radius = 2f;

	private Interactible selected;
	private bool interacting;
	private bool wasPressed;

	public Interactible Selected => selected;

	void Update()
	{
		if (Player == null)
		{
			return;
		}
		Interactible nearest = null;
		float nearestDistance = float.MaxValue;
		foreach (Collider collider in Physics.OverlapSphere(transform.position, Radius, ~0, QueryTriggerInteraction.Collide))
		{
			Interactible interactible = collider.GetComponentInParent<Interactible>();
			// Distance is taken to the collider's own transform, so an object with several
			// colliders is ranked by its nearest collider.
			float distance = Vector3.Distance(transform.position, collider.transform.position);
			if (interactible != null && interactible.isActiveAndEnabled && distance < nearestDistance)
			{
				nearest = interactible;
				nearestDistance = distance;
			}
		}
		if (nearest != selected)
		{
			if (selected != null)
			{
				selected.OnDeselect(this);
			}
			// If OnSelect refuses, nothing is selected, and it is asked again next frame because
			// nearest still differs.
			selected = nearest != null && nearest.OnSelect(this) ? nearest : null;
		}

		bool pressed = Controls.Interact;
		// wasPressed limits this to the frame the button goes down.
		if (pressed && !wasPressed && selected != null && !interacting && Player.CanAct)
		{
			StartCoroutine(DoInteract(selected));
		}
		wasPressed = pressed;
	}

	private System.Collections.IEnumerator DoInteract(Interactible interactible)
	{
		interacting = true;
		yield return interactible.OnInteract(this);
		interacting = false;
	}
}
