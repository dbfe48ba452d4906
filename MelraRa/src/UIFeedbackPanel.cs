/*
 * A feedback form. Init records the default colors and prefills the email from the session. Send
 * validates both fields, shows the loading panel and sends through Session. FeedbackResponse hides
 * the loading panel and reports the result. Close hides the form and runs a one-shot static
 * callback.
 */
using System;
using TMPro;
using UnityEngine;

public class UIFeedbackPanel : MonoBehaviour
{
    /// <summary>
    /// Static, run once by Close and then cleared, so it must be set again before each opening.
    /// </summary>
    public static Action onCloseCallback;
    public TMP_InputField message;
    public TMP_InputField email;

    Color defaultMessagePlaceholderColor;
    Color defaultEmailPlaceHolderColor;
    Color defaultEmailColor;

    public void Init()
    {
        // The defaults are recorded so Send can restore them after showing a red error state.
        defaultMessagePlaceholderColor = message.placeholder.color;
        defaultEmailPlaceHolderColor = email.placeholder.color;
        defaultEmailColor = email.textComponent.color;

        message.text = string.Empty;
        email.text = Session.I.CurrentEmail;
    }
    public void Send()
    {
        bool isValidMessage = false;
        // A message that contains only whitespace counts as empty.
        if (message.text.Trim().Equals(string.Empty))
        {
            isValidMessage = false;
            message.placeholder.color = Color.red;
        }
        else
        {
            isValidMessage = true;
            message.placeholder.color = defaultMessagePlaceholderColor;
        }
        if (isValidMessage)
        {
            // The email is checked only after the message passes, so an empty message leaves the
            // email colors unchanged.
            if (email.text.IsProperEmail())
            {
                isValidMessage = true;
                email.textComponent.color = defaultEmailColor;
                email.placeholder.color = defaultEmailPlaceHolderColor;
            }
            else
            {
                Singleton<PopupController>.I.Show(Session.GetLanguageString("WrongLoginFormat"));
                isValidMessage = false;
                email.textComponent.color = Color.red;
                email.placeholder.color = Color.red;
            }
        }
        if (!isValidMessage)
            return;

        Singleton<UIPrimeController>.I.GoLoadingPanel(true);
        Singleton<Session>.I.SendFeedback(email.text, message.text, FeedbackResponse);
    }

    public void OnClose()
    {
        // Goes through the controller, while Close hides the form directly and runs the callback.
        Singleton<UIPrimeController>.I.FeedbackToggle(false);
    }

    void FeedbackResponse(string callbackMessage)
    {
        Singleton<UIPrimeController>.I.GoLoadingPanel(false);
        // A null message means success; any other string is an error text shown for five seconds.
        if (callbackMessage == null)
            Singleton<PopupController>.I.Show(Session.GetLanguageString("MessageSuccessfullySent"));
        else
            Singleton<PopupController>.I.Show(callbackMessage, 5f);
    }

    public void Close()
    {
        gameObject.SetActive(false);
        onCloseCallback?.Invoke();
        onCloseCallback = null;
    }
}
