/*
 * One toggle per user profile in the account chooser. Init shows the name and marks blocked or
 * disabled accounts. Switching the toggle on either rejects the account with a popup or logs in
 * through the supplied callback and Session.
 */
using System;
using TMPro;
using UnityEngine.UI;

public class UIUserAuthToggle : UnityEngine.MonoBehaviour
{
    public TextMeshProUGUI nameLabel;

    private Action<UIUserAuthToggle> userChoosenMethod;
    private Api.Types.Profile user;

    public void Init(Api.Types.Profile user, Action<UIUserAuthToggle> method)
    {
        userChoosenMethod = method;
        this.user = user;
        // Names over 25 characters are cut; a 30-character name shows its first 25 characters
        // followed by three dots.
        if (user.name.Length > 25)
        {
            nameLabel.text = user.name.Substring(0, 25) + "...";
        }
        else
        {
            nameLabel.text = user.name;
        }

        // Copies the pressed color into the normal state, so blocked or disabled accounts look
        // pressed.
        if (user.status == (int)UserState.Blocked || user.disabled)
        {
            Toggle toggle = gameObject.GetComponent<Toggle>();
            ColorBlock cb = toggle.colors;
            cb.normalColor = cb.pressedColor;
            toggle.colors = cb;
        }
    }

    public void OnToggle()
    {
        // Switch-offs are ignored, for example when another toggle in a group takes over.
        if (!GetComponent<Toggle>().isOn)
        {
            return;
        }
        if (user.status != (int)UserState.Ok)
        {
            // Statuses whose value is at or below Candidate's also log out before the popup.
            if (user.status <= (int)UserState.Candidate)
            {
                Singleton<UIPublicPanel>.I.LogOut();
            }
            Singleton<PopupController>.I.SkipAll();
            // Each listed status shows a five-second popup and returns without logging in;
            // statuses 2–4 append the localized name keyed Status plus the number, such as
            // Status3.
            switch (user.status)
            {
                case (int)UserState.Deleted:
                    Singleton<PopupController>.I.Show(Session.GetLanguageString("UserDeletedString"), 5f, PopupType.Default);
                    return;
                case (int)UserState.Blocked:
                    Singleton<PopupController>.I.Show(Session.GetLanguageString("UserBlockedString"), 5f, PopupType.Default);
                    return;
                case 2:
                case 3:
                case 4:
                    Singleton<PopupController>.I.Show(Session.GetLanguageString("UserBlockedByStatus") + " <b>" + Session.GetLanguageString("Status" + user.status) + "</b>", 5f, PopupType.Default);
                    return;
                case (int)UserState.NotConfirmed:
                    Singleton<PopupController>.I.Show(Session.GetLanguageString("UserNotConfirmedString"), 5f, PopupType.Default);
                    return;
                case (int)UserState.Candidate:
                    Singleton<PopupController>.I.Show(Session.GetLanguageString("UserCandidateString"), 5f, PopupType.Default);
                    return;
            }
        }
        // Reached with Ok or with any status that has no case: the callback runs first, then the
        // auth panel closes and the game scene loads for this user.
        userChoosenMethod(this);
        Singleton<UIPrimeController>.I.authorizationPanel.gameObject.SetActive(false);
        Singleton<Session>.I.InitLoadingGamingScene(user);
    }

    public int GetUserId()
    {
        return user.id;
    }
}
