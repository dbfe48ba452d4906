/*
 * Draws a pie chart by stacking filled radial Images, one per slice. AddPart takes a fraction of
 * the full circle, and ResetChart destroys every slice.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Utils;

public class UIPieChart : MonoBehaviour
{
	private List<KeyValuePair<float, Image>> parts = new List<KeyValuePair<float, Image>>();

	public Sprite sprite;

	public void ResetChart()
	{
		foreach (KeyValuePair<float, Image> part in parts)
		{
			Destroy(part.Value.gameObject);
		}
		parts.Clear();
	}

	public void AddPart(float part, Color color)
	{
		float num = 0f;
		// Sums the degree keys of earlier slices. For example, after a 0.25 slice (key 90), a 0.5
		// slice is rotated by -90 on z and fills 180 degrees, starting where the first slice
		// ended.
		for (int i = 0; i < parts.Count; i++)
		{
			float key = parts[i].Key;
			num += key;
		}
		float f = 360f * part;
		GameObject gameObject = new GameObject(color.ToString());
		gameObject.transform.SetParent(base.transform);
		gameObject.transform.localPosition = Vector3.zero;
		gameObject.transform.localScale = Vector3.one;
		gameObject.transform.localEulerAngles = new Vector3(0f, 0f, 0f - num);
		Image image = gameObject.AddComponent<Image>();
		image.sprite = sprite;
		image.color = color;
		image.type = Image.Type.Filled;
		image.fillMethod = Image.FillMethod.Radial360;
		// For Radial360, origin 2 is the top, so the first slice starts at twelve o'clock.
		image.fillOrigin = 2;
		image.fillAmount = part;
		// Each slice is sized to the chart's own rect so all slices overlap exactly.
		gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().rect.width, GetComponent<RectTransform>().rect.height);
		parts.Add(new KeyValuePair<float, Image>(f, image));
	}
}
