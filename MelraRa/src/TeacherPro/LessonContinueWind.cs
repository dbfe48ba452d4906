using Lean.Gui;
using TeacherPro.Lessons;
using UnityEngine;

namespace TeacherPro
{
    /// <summary>
    /// Opens when the lesson time is up: the lesson goes on for more minutes, or ends through the
    /// end-lesson confirmation.
    /// </summary>
    public class LessonContinueWind : Window
    {
        [SerializeField] private LeanButton continueBtn;
        [SerializeField] private LeanButton endBtn;
        [SerializeField] private int addMinutes = 10;

        private void Start()
        {
            continueBtn.OnClick.AddListener(() =>
            {
                LessonManager.I.AddTimeToLesson(addMinutes);
                Close();
            });
            endBtn.OnClick.AddListener(() => Singleton<TProUIManager>.I.OpenWindow<EndLessonWind>());
        }
    }
}
