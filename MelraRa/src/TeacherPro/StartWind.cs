using Lean.Gui;
using UnityEngine;

namespace TeacherPro
{
    /// <summary>
    /// First window of the app; its start button leads to the sign-in page.
    /// </summary>
    public class StartWind : Window
    {
        [SerializeField] private LeanButton startBtn;

        private void Start()
        {
            startBtn.OnClick.AddListener(() =>
            {
                Close();
                Singleton<TProUIManager>.I.OpenPage<AuthPage>();
            });
        }
    }
}
