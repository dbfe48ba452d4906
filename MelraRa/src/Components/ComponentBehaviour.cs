using UnityEngine;
namespace Components {
	/// <summary>
	/// Base of the kit's components, with their own RectTransform at hand.
	/// </summary>
	public abstract class ComponentBehaviour : MonoBehaviour {
		public RectTransform RectTransform => (RectTransform)transform;
	}
}
