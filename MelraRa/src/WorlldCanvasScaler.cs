/*
 * Requires a Canvas and a CanvasScaler on the same object, and holds width, height and per-axis
 * scale values, defaulting to 1920 by 1080 at scale 1.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Canvas))]
[RequireComponent(typeof(CanvasScaler))]
public class WorlldCanvasScaler : MonoBehaviour
{
	public float width = 1920f;

	public float height = 1080f;

	public float scaleX = 1f;

	public float scaleY = 1f;
}
