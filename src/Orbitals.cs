/*
 * Keeps the player's orbitals evenly spaced on a rotating ring and raises Changed when the list
 * grows or shrinks. Update prunes destroyed entries, clears all of them while the player is
 * spawning, advances one shared angle and eases each orbital toward its slot. Disabling destroys
 * orbitals marked DestroyBetweenRooms, and re-enabling snaps the survivors onto the owner.
 */
using System.Collections.Generic;
using UnityEngine;

public class Orbitals : MonoBehaviour
{
	public float RotationSpeed = 30f;

	public float Smooth = 30f;

	public StackStat<float> Radius;

	private Vector3 offset = Vector3.up;

	private float angle;

	public List<Orbital> orbitals = new List<Orbital>();

	public Player Player { get; private set; }

	public List<Orbital> AllOrbitals => orbitals;

	public event System.Action<Orbitals> Changed;

	private void Start()
	{
		Player = GetComponent<Player>();
	}

	private void OnEnable()
	{
		foreach (Orbital orbital in orbitals)
		{
			if (orbital != null)
			{
				orbital.transform.position = base.transform.position;
			}
		}
	}

	private void OnDisable()
	{
		foreach (Orbital orbital in orbitals)
		{
			if (orbital != null && orbital.DestroyBetweenRooms)
			{
				Object.Destroy(orbital.gameObject);
			}
		}
		orbitals.RemoveAll((Orbital o) => o == null);
	}

	public void Add(Orbital orbital)
	{
		orbitals.Add(orbital);
		orbital.transform.position = base.transform.position + offset;
		this.Changed?.Invoke(this);
	}

	public void Remove(Orbital orbital)
	{
		orbitals.Remove(orbital);
		this.Changed?.Invoke(this);
	}

	public void Update()
	{
		// Unity's == null matches destroyed objects, so orbitals destroyed elsewhere drop out here
		// and listeners are told.
		if (orbitals.RemoveAll((Orbital o) => o == null) > 0)
		{
			this.Changed?.Invoke(this);
		}
		if (Player.State == EntityState.Spawning)
		{
			foreach (Orbital orbital in orbitals)
			{
				if (orbital != null)
				{
					Object.Destroy(orbital.gameObject);
				}
			}
			orbitals.Clear();
			// Changed fires on every frame that the player stays Spawning.
			this.Changed?.Invoke(this);
		}
		angle += Time.deltaTime * RotationSpeed;
		for (int i = 0; i < orbitals.Count; i++)
		{
			Orbital orbital = orbitals[i];
			if (!(orbital == null))
			{
				// With 4 orbitals, index 1 sits 90 degrees past the shared angle; lerping by
				// deltaTime times Smooth closes about half the gap per frame at 60 fps with Smooth
				// 30.
				float slotAngle = (float)i / orbitals.Count * 360f + angle;
				Quaternion quaternion = Quaternion.Euler(0f, slotAngle, 0f);
				orbital.transform.position = Vector3.Lerp(orbital.transform.position, base.transform.position + offset + quaternion * Vector3.forward * Radius.Value, Time.deltaTime * Smooth);
				orbital.transform.forward = quaternion * Vector3.right;
			}
		}
	}
}
