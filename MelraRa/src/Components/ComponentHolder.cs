/*
 * Declares a ComponentBehaviour subclass that adds no members of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using UnityEngine.Events;
namespace Components {
	public class ComponentHolder:ComponentBehaviour {
	}
}
