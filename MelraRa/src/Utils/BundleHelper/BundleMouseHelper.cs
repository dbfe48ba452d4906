/*
 * Passes Unity's built-in mouse messages on to events set up in the inspector, so behaviour can be
 * wired without code. Unity sends these messages only to objects that have a collider. Events that
 * were never assigned are skipped by the null checks.
 */
using UnityEngine;
using UnityEngine.Events;

// ReSharper disable once CheckNamespace
namespace Utils.BundleHelper
{
    class BundleMouseHelper : MonoBehaviour
    {
        public UnityEvent onMouseDown;
        public UnityEvent onMouseUp;
        public UnityEvent onMouseEnter;
        public UnityEvent onMouseExit;
        public UnityEvent onMouseOver;
        public UnityEvent onMouseDrag;
        public UnityEvent onMouseUpAsButton;

        void OnMouseDown()
        {
            onMouseDown?.Invoke();
        }

        void OnMouseDrag()
        {
            onMouseDrag?.Invoke();
        }

        void OnMouseEnter()
        {
            onMouseEnter?.Invoke();
        }

        void OnMouseExit()
        {
            onMouseExit?.Invoke();
        }

        /// <summary>
        /// Unity sends this every frame while the pointer stays over the collider.
        /// </summary>
        void OnMouseOver()
        {
            onMouseOver?.Invoke();
        }

        void OnMouseUp()
        {
            onMouseUp?.Invoke();
        }

        /// <summary>
        /// Fires only when the button is released over the same collider it was pressed on.
        /// </summary>
        void OnMouseUpAsButton()
        {
            onMouseUpAsButton?.Invoke();
        }
    }
}
