/*
 * Spawns pooled floating-text objects, either at a transform's position or at a world position. It
 * initialises each with its text, an optional icon and an optional colour, and returns it to the
 * caller.
 */
using UnityEngine;

public class FloatingTextManager : Singleton<FloatingTextManager>
{

	public FloatingTextUIObjectPool ObjectPool;

	public FloatingTextUI ShowText(Transform root, string text, Sprite icon = null, Color? color = null)
	{
		FloatingTextUI floatingTextUI = this.ObjectPool.Spawn(root.transform.position, Quaternion.identity, null, true);
		floatingTextUI.Initialize(text, icon, color);
		return floatingTextUI;
	}

	public FloatingTextUI ShowText(Vector3 position, string text, Sprite icon = null, Color? color = null)
	{
		FloatingTextUI floatingTextUI = this.ObjectPool.Spawn(position, Quaternion.identity, null, true);
		floatingTextUI.Initialize(text, icon, color);
		return floatingTextUI;
	}

}
