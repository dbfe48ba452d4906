/*
 * Shows progress by resizing the fill rect's width to a fraction of the bar width cached in
 * OnValidate.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Components {
	public class HorizontalProgressBar : ProgressBar {
		private float m_Width;

		protected override void OnValidate() {
			m_Width = RectTransform.rect.width;
			base.OnValidate();
		}

		protected override void SetFillAmount(float amount) {
			Vector2 delta = ProgressTransform.sizeDelta;
			// The height is kept as it is. With a cached width of 200 and an amount of 0.25, the
			// fill becomes 50 wide.
			ProgressTransform.sizeDelta = new Vector2(m_Width*amount, delta.y);
		}
	}

}
