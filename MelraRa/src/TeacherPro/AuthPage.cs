/*
 * Handles teacher sign-in. It validates the email, calls AuthApi.Login, and then either logs in
 * the only returned profile or lists the profiles so the user can choose one. When the reply is
 * empty, it tries the credentials stored through IndexEx as an offline user. Login accepts only
 * role_id 4 and hooks InvokeLoginCallback to Session.OnLogin. That callback runs the handlers Init
 * registered, which open the menu page and then load students and groups. Opening the page always
 * logs out first.
 */
using System;
using System.Collections.Generic;
using Api;
using Api.Types;
using MelraRa;
using TeacherPro.Pages;
using UnityEngine;
using Utils;

namespace TeacherPro
{
    public class AuthPage : Page
    {
        /// <summary>
        /// Static, so the handlers added in Init stay registered beyond one instance. Init adds
        /// OpenMenuPage and then GetGroups, and they run in that order.
        /// </summary>
        public static Action onLoginCallback;
        public TMPro.TMP_InputField login;
        public TMPro.TMP_InputField password;
        
        [SerializeField] private UIUser userTogglePrefab;
        [SerializeField] private RectTransform loginPasswordPanel;
        [SerializeField] private RectTransform userSelectionPanel;
        [SerializeField] private Transform userListContent;

        /// <summary>
        /// Opens the groups panel, requests all students and turns on the groups toggle if it is
        /// off. Groups are requested only after the students arrive, in OnGetAllStudents.
        /// </summary>
        public static void GetGroups()
        {
            Singleton<QuavivexAnimationHelper>.I.LoadBundleAssets();
            Singleton<TProUIManager>.I.OpenPanel<GroupsPanel>(true);
            UserApi.GetAllStudents(OnGetAllStudents);
            if (!Singleton<TProUIManager>.I.groupsTogg.On) Singleton<TProUIManager>.I.groupsTogg.On = true;
        }

        public override void Open()
        {
            base.Open();
            // Opening the page always logs out, which brings back the login/password panel and
            // hides profile selection.
            LogOut();
        }

        public void Init()
        {
            // When stored credentials exist, they fill the fields: index 0 is the login and index
            // 1 is the password.
            string[] res = Singleton<Session>.I.LoadLoginPassword();
            if (res != null)
            {
                login.text = res[0];
                password.text = res[1];
            }
            onLoginCallback += OpenMenuPage;
            onLoginCallback += GetGroups;
        }

        public void OnStartButton()
        {
            // The login is trimmed and lowercased in the field itself. The password is trimmed
            // only in the values stored in Session and sent to the API; the field keeps the text
            // as typed.
            login.text = login.text.Trim().ToLower();
            if (!SorobanUtility.IsProperEmail(login.text))
            {
                Singleton<PopupController>.I.Show(Session.GetLanguageString("WrongLoginFormat"));
                return;
            }
            
            Singleton<Session>.I.Login = login.text;
            Singleton<Session>.I.CurrentEmail = login.text;
            Singleton<Session>.I.CurrentPassword = password.text.Trim();
            AuthApi.Login(login.text, password.text.Trim(), OnAuthResponse);
        }

        public void Login(Profile profile, AuthUser offlineUser = null)
        {
            // TestVar3 marks a login made with an offline user. OnGetAllStudents later checks it
            // to skip caching the students.
            Session.TestVar3 = offlineUser != null;

            // Only role_id 4 is accepted. Any other role shows the WrongAccountType popup and
            // nobody is signed in.
            if (profile.role_id == 4)
            {
                // The handler is removed before it is added, so repeated logins fire
                // onLoginCallback only once.
                Session.OnLogin -= InvokeLoginCallback;
                Session.OnLogin += InvokeLoginCallback;

                // For an offline user, the id is set and the profile is selected directly, and
                // SetUserCredentials is skipped.
                if (Session.TestVar3)
                {
                    Singleton<Session>.I.CurrentUserId = offlineUser.id;
                    Singleton<Session>.I.ProfileSelectCallback(offlineUser, true);
                    return;
                }

                Singleton<Session>.I.SetUserCredentials(profile);
            }
            else
            {
                DebugEx.Log("Нужен акк учителя");
                string message = Session.GetLanguageString("WrongAccountType");
                Singleton<PopupController>.I.Show(message);
            }
        }

        public void OpenMenuPage()
        {
            Singleton<TProUIManager>.I.OpenPage<MenuPage>(true);
        }

        private static void InvokeLoginCallback()
        {
            onLoginCallback?.Invoke();
        }

        public void OnQuit()
        {
            // From the login form, quitting goes to the schools panel. From profile selection, it
            // logs out, which shows the login form again.
            if (loginPasswordPanel.gameObject.activeSelf)
                Singleton<TProUIManager>.I.OpenPanel<SchoolsPanel>(true);
            else
            {
                LogOut();
            }
        }

        public void TogglePassword(bool value)
        {
            password.contentType = value ? TMPro.TMP_InputField.ContentType.Standard : TMPro.TMP_InputField.ContentType.Password;
            password.ActivateInputField();
        }

        /// <summary>
        /// Being async void, this method cannot be awaited by callers. Students are cached first,
        /// except for an offline login, and then assigned to AllStudents. Groups are cached before
        /// GroupsPanel receives them.
        /// </summary>
        private static async void OnGetAllStudents(List<Student> students)
        {
            if (!Session.TestVar3)
                await TProApp.CacheAllStudent(students);

            TProApp.AllStudents = students;
            UserApi.GetGroups(async (groups) =>
            {
                await TProApp.CacheGroup(groups);
                Singleton<TProUIManager>.I.GetPanel<GroupsPanel>().OnGroupsLoaded(groups);
            });
        }

        private void Awake()
        {
            Session.IsNewApi = true;
            Init();
        }

        private void OnAuthResponse(List<Profile> authResponse)
        {
            if (authResponse == null || authResponse.Count == 0)
            {
                // Without an answer, the credentials of the last online login sign in offline
                // inside its window.
                if (IndexEx.CheckUser() && IndexEx.TryLoad(login.text, password.text.Trim()))
                {
                    Login(new Profile(IndexEx.user), IndexEx.user);
                    return;
                }
                // Otherwise an empty or null reply counts as a wrong login or password; the hint
                // is shown in the cleared password field.
                TMPro.TextMeshProUGUI placeholder = (TMPro.TextMeshProUGUI) password.placeholder;
                placeholder.text = Session.GetLanguageString("WrongLoginPassword");
                placeholder.color = Color.red;
                password.text = string.Empty;
                return;
            }

            // Credentials are saved only after a non-empty reply. Buttons left from an earlier
            // reply are destroyed before the new ones are built.
            Singleton<Session>.I.SaveLoginSettings(login.text.Trim(), password.text.Trim());
            foreach (Transform child in userListContent)
                Destroy(child.gameObject);
            for (int i = 0; i < authResponse.Count; i++)
            {
                Profile profile = authResponse[i];
                UIUser uiUser = Instantiate(userTogglePrefab, userListContent);
                // A copy of i is captured because all closures share the single for-loop variable.
                // Without the copy, every button would read the final index, which is past the end
                // of the list.
                int pr = i;
                uiUser.SetValues(profile.name, () =>
                {
                    Login(authResponse[pr]);
                });
            }
        
            // With a single profile, login happens at once and the login form stays visible. With
            // several profiles, the selection panel replaces the form.
            if (authResponse.Count == 1)
            {
                Login(authResponse[0]);
            }
            else
            {
                loginPasswordPanel.gameObject.SetActive(false);
                userSelectionPanel.gameObject.SetActive(true);
            }
        }

        private void LogOut()
        {
            Singleton<Session>.I.LogOut();
            loginPasswordPanel.gameObject.SetActive(true);
            userSelectionPanel.gameObject.SetActive(false);
        }
    }
}
