/*
 * Base for clickable objects. It subscribes to EventManager.OnFocusChange while enabled and, by
 * default, raises OnClick on every focus change; overrides can filter by the components passed in.
 */
using UnityEngine;
using UnityEngine.Events;

public abstract class Clickable : MonoBehaviour
{
    public UnityEvent OnClick;

    protected virtual void Clicked(Component[] components)
    {
        OnClick?.Invoke();
    }

    protected virtual void OnEnable()
    {
        EventManager.OnFocusChange += Clicked;
    }

    protected virtual void OnDisable()
    {
        EventManager.OnFocusChange -= Clicked;
    }
}
