/*
 * Shows its renderer while hovered unless the pointer is over UI; the public OnClick raises
 * OnClicked, hides the renderer and, with offAfterClick set, disables the component.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;

public class ThemesGear2D : MonoBehaviour
{
    [SerializeField] bool offAfterClick = true;

    private Renderer myRenderer;
    public event Action OnClicked;

    public void OnClick()
    {
        OnClicked?.Invoke();

        if (myRenderer)
            myRenderer.enabled = false;

        // Once disabled, the enabled checks in the hover handlers keep the renderer hidden.
        if (offAfterClick)
            enabled = false;
    }

    private void Start()
    {
        myRenderer = GetComponent<Renderer>();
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
