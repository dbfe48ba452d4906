/*
 * Invokes every assigned UnityEvent once, in array order, when the object awakes, skipping null
 * entries.
 */
using UnityEngine;
using UnityEngine.Events;

public class BundleEventsHelper : MonoBehaviour {

    public UnityEvent[] events;

    void Awake() {
        if (events != null && events.Length > 0) {
            foreach (var unityEvent in events) {
                unityEvent?.Invoke();
            }
        }
    }
}
