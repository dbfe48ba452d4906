using Lean.Gui;
using MelraRa.Utils;
using UnityEngine;

namespace TeacherPro
{
    /// <summary>
    /// Settings window: the error reports, sign-out, and a back button that restores the panel shown
    /// before it opened.
    /// </summary>
    public class SettingsWind : Window
    {
        [SerializeField] private LeanButton backBtn;
        [SerializeField] private LeanButton errorsBtn;
        [SerializeField] private LeanButton logoutBtn;

        private void Start()
        {
            backBtn.OnClick.AddListener(() =>
            {
                Close();
                Singleton<TProUIManager>.I.SetActiveLastPanelAndToggle();
            });
            errorsBtn.OnClick.AddListener(() => Singleton<ErrorReporting>.I.ShowWindow());
            logoutBtn.OnClick.AddListener(() =>
            {
                Close();
                Singleton<TProUIManager>.I.Logout();
            });
        }
    }
}
