using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Aims at the ground point under the mouse, or along the aim stick on a controller, and turns the
/// projectile source toward it.
/// </summary>
public class AimAction : PlayerAction
{
	public Transform RotationRoot;
	public Transform ProjectileSource;
	public Transform TargetDisplay;
	public float StickAimDistance = 5f;

	private bool testMode;
	private Vector3 testTarget;

	public Vector3 AimDirection { get; private set; } = Vector3.forward;

	public void TestMode(Vector3 target)
	{
		testMode = true;
		testTarget = target;
	}

	void Update()
	{
		if (Player == null)
		{
			return;
		}
		Vector3 target = testMode ? testTarget : GetAimPoint();
		Vector3 direction = Vector3Utils.FlatY(target - transform.position);
		if (direction.magnitude > 0.01f)
		{
			AimDirection = direction.normalized;
		}
		TargetDisplay.position = target;
		ProjectileSource.rotation = Quaternion.LookRotation(AimDirection);
	}

	private Vector3 GetAimPoint()
	{
		if (Singleton<InputManager>.Instance.InputMode == InputMode.KeyboardAndMouse)
		{
			Ray ray = Singleton<CameraFollow>.Instance.Camera.ScreenPointToRay(Controls.MousePosition);
			float height = transform.position.y;
			if (Mathf.Abs(ray.direction.y) > 0.0001f)
			{
				return ray.origin + ray.direction * ((height - ray.origin.y) / ray.direction.y);
			}
			return TargetDisplay.position;
		}
		Vector3 stick = Controls.StickAim;
		if (stick.magnitude < 0.1f)
		{
			return transform.position + AimDirection * StickAimDistance;
		}
		return transform.position + stick.normalized * StickAimDistance;
	}

	/// <summary>
	/// Keeps the preview at the aim point while the button is held.
	/// </summary>
	public IEnumerator Place(Transform preview, Func<bool> buttonPressed)
	{
		while (buttonPressed())
		{
			preview.position = TargetDisplay.position;
			yield return null;
		}
	}
}
