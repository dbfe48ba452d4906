/*
 * Turns a screen-space click into a UI selection plus a focus notification. Init must supply the
 * EventSystem before OnClick runs. OnClick raycasts through it, selects what was hit and
 * broadcasts the hit transforms through the static OnFocusChange event, which every instance
 * shares.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

[Serializable]
[CreateAssetMenu]
public class EventManager : ScriptableObject
{
	public static event Action<Component[]> OnFocusChange;

	public EventSystem MyEventSystem { get; private set; }

	[SerializeField] private LayerMask worldLayerMask = 0;

	public LayerMask WorldLayerMask => worldLayerMask;

	public void Init(EventSystem eventSystem)
	{
		MyEventSystem = eventSystem;
	}

	public void OnClick(Vector3 eventPosition, Component component = null)
	{
		var pointer = new PointerEventData(MyEventSystem)
		{
			position = eventPosition
		};

		var results = new List<RaycastResult>();
		MyEventSystem.RaycastAll(pointer, results);

		// Raycast hits take priority over the fallback component. Only the first result is
		// selected, but listeners get the transform of every hit in RaycastAll's sorted order.
		if (results.Count > 0)
		{
			MyEventSystem.SetSelectedGameObject(results[0].gameObject);

			var components = new Component[results.Count];
			for (var i = 0; i < results.Count; i++)
				components[i] = results[i].gameObject.transform;

			OnFocusChange?.Invoke(components);
		}
		else if (component)
		{
			MyEventSystem.SetSelectedGameObject(component.gameObject);

			OnFocusChange?.Invoke(new Component[] { component.transform });
		}
		else
		{
			// With no hit and no fallback, the selection is cleared and listeners receive null
			// rather than an empty array.
			MyEventSystem.SetSelectedGameObject(null);

			OnFocusChange?.Invoke(null);
		}
	}
}
