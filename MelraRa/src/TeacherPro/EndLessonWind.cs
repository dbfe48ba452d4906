/*
 * Confirmation window for ending a lesson. Clicking its yes button turns this window off and then
 * ends the current lesson, passing false.
 */
using Lean.Gui;
using TeacherPro.Lessons;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.SocialPlatforms;

namespace TeacherPro
{
    public class EndLessonWind : Window
    {
        [SerializeField] private LeanButton yesBtn;

        private void Start()
        {
            yesBtn.OnClick.AddListener(() =>
            {
                leanWind.TurnOff();
                LessonManager.I.EndLesson(false);
            });
        }
    }
}
