/*
 * Handles the login form and the choice of profile after login. Init restores saved credentials,
 * resets the placeholders and destroys profile toggles left from an earlier login. OnStartButton
 * validates the email, stores the credentials in Session and calls AuthApi.Login. Its callback,
 * OnAuthResponse, either shows an error or builds one toggle per returned profile. The saved login
 * settings array holds the login, the password and a stored user id at indexes 0, 1 and 2, and
 * that id preselects a profile.
 */
using Api;
using Api.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIAuthorizationPanel : MonoBehaviour
{
    [SerializeField] Transform userTogglePrefab;
    [SerializeField] TMP_InputField login;
    [SerializeField] TMP_InputField password;
    [SerializeField] Toggle isPasswordVisible;
    [SerializeField] RectTransform loginPasswordPanel;
    [SerializeField] RectTransform userSelectionPanel;
    /// <summary>
    /// Looked up once in Init from the selection panel's scroll view, including inactive objects,
    /// because the selection panel may be hidden at that point.
    /// </summary>
    VerticalLayoutGroup userListContent;

    List<Toggle> userList = new List<Toggle>();
    /// <summary>
    /// Set when a request is sent and cleared only in OnAuthResponse, so further start clicks are
    /// ignored until a response arrives.
    /// </summary>
    bool _logingIn;

    public void Init()
    {
        string[] loginSettings = Singleton<Session>.I.LoadLoginPassword();
        if (loginSettings != null)
        {
            login.text = loginSettings[0];
            password.text = loginSettings[1];
        }

        _logingIn = false;
        login.placeholder.color = new Color(0.196f, 0.196f, 0.196f, 0.5f);
        (login.placeholder as TextMeshProUGUI).text = Session.GetLanguageString("LoginInputFieldPlaceholderText");
        password.placeholder.color = new Color(0.196f, 0.196f, 0.196f, 0.5f);
        (password.placeholder as TextMeshProUGUI).text = Session.GetLanguageString("PasswordInputFieldPlaceholderText");
        if (!userListContent)
            userListContent = userSelectionPanel.GetComponentInChildren<ScrollRect>(true).GetComponentInChildren<VerticalLayoutGroup>(true);

        foreach (Toggle t in userList)
        {
            // Detaching first removes the toggle from the layout at once, because Destroy only
            // takes effect at the end of the frame.
            t.transform.SetParent(null);
            Destroy(t.gameObject);
        }
        userList.Clear();

        loginPasswordPanel.gameObject.SetActive(true);
        userSelectionPanel.gameObject.SetActive(false);
    }

    public void OnStartButton()
    {
        if (_logingIn)
            return;
        login.text = login.text.Trim().ToLower();
        if (!login.text.IsProperEmail())
        {
            Singleton<PopupController>.I.Show(Session.GetLanguageString("WrongLoginFormat"));
            return;
        }
        _logingIn = true;
        Singleton<Session>.I.Login = login.text;
        Singleton<Session>.I.CurrentEmail = login.text;
        string pwd = password.text.Trim();
        Singleton<Session>.I.CurrentPassword = pwd;
        // Set before the request so the API layer targets the new endpoint.
        Session.IsNewApi = true;
        AuthApi.Login(login.text, password.text.Trim(), OnAuthResponse);
    }

    void OnOldAuthResponse(AuthResponse authResponse)
    {
        // An explicit redirect message, a null response or an empty data array each cause a retry
        // through the new API.
        if (authResponse?.info == "Redirect to new api" || authResponse?.data == null || authResponse.data.Length == 0)
        {
            Session.IsNewApi = true;
            AuthApi.Login(login.text, password.text.Trim(), OnAuthResponse);
        }
        else
        {
            Session.IsNewApi = false;
            // The "old_app_version" token is treated as a failed login, so the user sees the
            // wrong-password state first.
            if (authResponse?.data == null || authResponse.data.Length == 0 || authResponse.data[0].token.Equals("old_app_version"))
                OnAuthResponse(null);
            else
            {
                List<Api.Types.Profile> newData = authResponse.data.Select(user => new Api.Types.Profile(user)).ToList();
                OnAuthResponse(newData);
            }
            // Runs after OnAuthResponse(null), so the version message follows the error state that
            // OnAuthResponse set.
            if (authResponse.data[0].token.Equals("old_app_version"))
            {
                Singleton<PopupController>.I.Show(Session.GetLanguageString("old_app_version"), 5f);
                return;
            }
        }
    }

    public void TogglePassword()
    {
        // When the toggle is on, the password is shown as plain text. Reactivating the field keeps
        // focus on it after the toggle is clicked.
        password.contentType = isPasswordVisible.isOn ? TMP_InputField.ContentType.Standard : TMP_InputField.ContentType.Password;
        password.ActivateInputField();
    }

    public void OnQuit()
    {
        Singleton<Session>.I.LogOut(null);
    }

    void OnAuthResponse(List<Api.Types.Profile> authResponse)
    {
        _logingIn = false;
        // The loading panel is hidden on every outcome, success or failure.
        Singleton<UIPrimeController>.I.GoLoadingPanel(false);

        //If something is wrong with authentication
        if (authResponse == null || authResponse.Count == 0)
        {
            // The error is shown in the password placeholder, and the password text is cleared so
            // that placeholder becomes visible.
            TextMeshProUGUI placeholder = (TextMeshProUGUI)password.placeholder;
            placeholder.text = Session.GetLanguageString("WrongLoginPassword");
            placeholder.color = Color.red;
            password.text = string.Empty;
            loginPasswordPanel.gameObject.SetActive(true);
            userSelectionPanel.gameObject.SetActive(false);
            gameObject.SetActive(true);

            return;
        }

        // Credentials are saved only after a login that returned at least one profile.
        Session.I.SaveLoginSettings(login.text.Trim(), password.text.Trim());

        foreach (Toggle t in userList)
        {
            t.transform.SetParent(null);
            Destroy(t.gameObject);
        }
        userList.Clear();
        for (var i = 0; i < authResponse.Count; i++)
        {
            Transform newUserProfileToggle = Instantiate(userTogglePrefab);
            newUserProfileToggle.GetComponent<UIUserAuthToggle>().Init(authResponse[i], OnToggleUser);
            newUserProfileToggle.SetParent(userListContent.transform);
            newUserProfileToggle.localScale = Vector3.one;
            userList.Add(newUserProfileToggle.GetComponent<Toggle>());
        }
        // A single profile is selected automatically without showing the selection panel.
        if (authResponse.Count == 1)
            userList[0].isOn = true;
        else
        {
            string[] loginSettings = Singleton<Session>.I.LoadLoginPassword();
            bool isUserFound = false;
            // With several profiles and a saved user id, the matching toggle is turned on and the
            // others off. If no profile matches, the session is logged out and the greetings panel
            // is shown. Without a saved id, the selection panel is shown so the user can choose.
            if (loginSettings != null && !string.IsNullOrEmpty(loginSettings[2]))
            {
                for (var i = 0; i < userList.Count; i++)
                {
                    if (userList[i].GetComponent<UIUserAuthToggle>().GetUserId() != int.Parse(loginSettings[2]))
                        userList[i].isOn = false;
                    else
                    {
                        isUserFound = true;
                        userList[i].isOn = true;
                    }
                }
                if (!isUserFound)
                {
                    Singleton<UIPublicPanel>.I.LogOut();
                    Singleton<UIPrimeController>.I.GoGreetings();
                }
            }
            else
                userSelectionPanel.gameObject.SetActive(true);
        }
    }

    void OnToggleUser(UIUserAuthToggle userToggle)
    {
        // Keeps only the chosen toggle on and saves its user id, then hides the selection panel.
        for (var i = 0; i < userList.Count; i++)
        {
            if (userList[i] != userToggle.GetComponent<Toggle>())
                userList[i].isOn = false;
            else
            {
                Session.I.SaveUserId(userToggle.GetUserId());
            }
        }
        userSelectionPanel.gameObject.SetActive(false);
    }
}
