/*
 * Holds the background and fill images for one heart drawn by the health bar.
 */
using UnityEngine;
using UnityEngine.UI;

public class HeartUI : MonoBehaviour
{
	public Image Background;
	public Image Graphic;
}
