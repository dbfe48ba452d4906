/*
 * Popup supplies empty virtual members for IPopup, so a subclass overrides only what it needs.
 * UIWarning is a message box that hides by disabling its images, texts and canvas group rather
 * than the GameObject. It fades by setting their alpha and sends its yes and no buttons to
 * callbacks in the PopupItem given to SetElement.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public abstract class Popup : MonoBehaviour, IPopup
{
    public virtual void ChangeTransparency(float transparency)
    {
    }

    public virtual void SetActive(bool isActive)
    {
    }

    public virtual void SetText(string text)
    {
    }

    public virtual void SetElement(PopupItem popup)
    {
    }
}

[Serializable]
public class UIWarning : Popup
{
    public TextMeshProUGUI message;

    public Image background;
    public Image[] closeBtn;
    public Button[] buttons;
    public CanvasGroup canvasGroup;
    public TextMeshProUGUI[] texts;

    private Color defaultTextColor;
    private PopupItem popup;

    private void Start()
    {
        // Saved before any fade so that ChangeTransparency keeps the text's original RGB.
        defaultTextColor = message.color;
        SetActive(false);
    }

    public override void SetText(string text)
    {
        message.text = text;
    }

    public override void ChangeTransparency(float transparency)
    {
        // All parts share one alpha, so 0.5 makes the background, text and close images half
        // visible.
        background.color = new Color(1, 1, 1, transparency);
        message.color = new Color(defaultTextColor.r, defaultTextColor.g, defaultTextColor.b, transparency);
        foreach (var img in closeBtn)
        {
            img.color = new Color(1, 1, 1, transparency);
        }
        if (canvasGroup != null)
        {
            canvasGroup.alpha = transparency;
        }
    }

    public override void SetActive(bool isActive)
    {
        background.enabled = isActive;
        message.enabled = isActive;
        foreach (var img in closeBtn)
        {
            img.enabled = isActive;
        }
        foreach (var text in texts)
        {
            text.enabled = isActive;
        }
        if (canvasGroup != null)
        {
            canvasGroup.enabled = isActive;
        }
    }

    public void OnYesButtonClick()
    {
        // Callback 0 answers yes and callback 1 answers no; a missing or null entry does nothing.
        if (popup.buttonsCallback.Length > 0)
        {
            popup.buttonsCallback[0]?.Invoke();
        }
    }

    public void OnNoButtonClick()
    {
        if (popup.buttonsCallback.Length > 1)
        {
            popup.buttonsCallback[1]?.Invoke();
        }
    }

    public override void SetElement(PopupItem popup)
    {
        this.popup = popup;
        // Labels come from the first two strings only when any are given; otherwise the previous
        // labels stay.
        if (popup.buttons != null && popup.buttons.Length > 0)
        {
            texts[0].text = popup.buttons[0];
            texts[1].text = popup.buttons[1];
        }
    }
}
