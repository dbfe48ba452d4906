using UnityEngine;
namespace Components {
	/// <summary>
	/// Holds a value from 0 to 1 and hands it to SetFillAmount, which sizes ProgressTransform.
	/// </summary>
	public abstract class ProgressBar : ComponentBehaviour {
		[SerializeField] private RectTransform m_ProgressTransform;
		[SerializeField, Range(0, 1)] private float m_Value;

		public RectTransform ProgressTransform => m_ProgressTransform;

		protected virtual void OnValidate() {
			SetFillAmount(m_Value);
		}

		protected abstract void SetFillAmount(float amount);
	}
}
