using System;
using UnityEngine;

/// <summary>
/// Passes this object's trigger entries on to whoever listens.
/// </summary>
public class TriggerRelay : MonoBehaviour
{
	public event Action<Collider> TriggerEnter;

	private void OnTriggerEnter(Collider other)
	{
		TriggerEnter?.Invoke(other);
	}
}
