/*
 * A reusable yes/no dialog. Init sets the text and stores the callbacks; OnYes or OnNo runs the
 * matching callback and then hides the panel.
 */
using System;
using TMPro;
using UnityEngine;

public class UIConfirmPanel : Singleton<UIConfirmPanel>
{
    public TextMeshProUGUI messageText;
    public TextMeshProUGUI yesButtonText;
    public GameObject noButton;
    Action yesCallback;
    Action noCallback;

    public void Init(Action yesCallback, Action noCallback, string text = "", string yesButtonText = "")
    {
        // Empty arguments fall back to localized default texts.
        if (string.IsNullOrEmpty(yesButtonText))
            yesButtonText = Session.GetLanguageString("YesButtonText");
        // The no button's visibility is updated only when custom text is given. With the default
        // text it keeps whatever state it had before.
        if (string.IsNullOrEmpty(text))
            text = Session.GetLanguageString("ConfirmationQuestionText");
        else
            noButton.SetActive(noCallback != null);

        messageText.text = text;
        this.yesButtonText.text = yesButtonText;
        this.yesCallback = yesCallback;
        this.noCallback = noCallback;
    }

    public void OnYes()
    {
        // A null callback is skipped, and the panel hides in either case.
        yesCallback?.Invoke();
        SetActive(false);
    }

    public void OnNo()
    {
        noCallback?.Invoke();
        SetActive(false);
    }

    internal void SetActive(bool flag)
    {
        gameObject.SetActive(flag);
    }
}
