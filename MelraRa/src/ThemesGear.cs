/*
 * Clickable 3D object that shows its renderer while hovered, unless the pointer is over UI. On
 * click it raises OnClicked, hides the renderer and, with offAfterClick set, disables itself.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;


[RequireComponent(typeof(Collider))]
public class ThemesGear : Clickable
{
    [SerializeField] bool offAfterClick = true;

    private Renderer myRenderer;
    public event Action OnClicked;

    protected override void Clicked(Component[] components)
    {
        // Reacts only when this transform is the first component in the click result.
        if (components == null || components[0] != transform)
            return;

        OnClicked?.Invoke();

        if (myRenderer)
            myRenderer.enabled = false;

        if (offAfterClick)
            enabled = false;
    }

    private void Start()
    {
        myRenderer = GetComponent<Renderer>();
        // The renderer starts hidden and shows only during hover.
        if (myRenderer) myRenderer.enabled = false;
    }

    private void OnMouseOver()
    {
        if (!enabled || EventSystem.current.IsPointerOverGameObject()) return;

        if (myRenderer)
            myRenderer.enabled = true;
    }

    private void OnMouseExit()
    {
        if (!enabled) return;

        if (myRenderer)
            myRenderer.enabled = false;
    }
}
