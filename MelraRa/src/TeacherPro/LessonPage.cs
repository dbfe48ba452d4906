/*
 * Page for running a lesson. Opening it shows PreGamePanel, and its back button returns to
 * MenuPage and restores the last panel and toggle. Start connects ESManager's digit, stat and
 * summary events to LessonManager. OnDestroy detaches them again, along with the pending OnLoaded
 * hook.
 */
using MelraRa;
using TeacherPro.DB;
using TeacherPro.Lessons;
using UnityEngine;

namespace TeacherPro
{
    public class LessonPage : Page
    {
        #region Inspector

        [SerializeField] private Lean.Gui.LeanButton backBtn;

        #endregion

        public PreGamePanel preGamePanel;

        private void Start()
        {
            backBtn.OnClick.AddListener(() =>
            {
                Singleton<TProUIManager>.I.OpenPage<TeacherPro.Pages.MenuPage>(true);
                Singleton<TProUIManager>.I.SetActiveLastPanelAndToggle();
            });

            // If ESManager does not exist yet, the subscription waits until its OnLoaded event
            // fires.
            if (Singleton<ESManager>.NoInstance())
                ESManager.OnLoaded += SubscribeEvents;
            else
                SubscribeEvents();
        }

        private static void SubscribeEvents()
        {
            var eManager = Singleton<ESManager>.I;
            eManager.OnDigitsChanged += Singleton<TeacherPro.Lessons.LessonManager>.I.OnDigitsChanged;
            eManager.OnGetStat += Singleton<TeacherPro.Lessons.LessonManager>.I.SetTestClassStat;
            eManager.OnGetSummary += Singleton<TeacherPro.Lessons.LessonManager>.I.SetTestClassSummary;
        }

        private void OnDestroy()
        {
            ESManager.OnLoaded -= SubscribeEvents;
            UnsubscribeLessonEvents();
        }

        private static void UnsubscribeLessonEvents()
        {
            // The handlers are removed only when both singletons still have an instance.
            if (Singleton<ESManager>.CheckInstance(true) && Singleton<TeacherPro.Lessons.LessonManager>.CheckInstance(true))
            {
                var eManager = Singleton<ESManager>.I;
                eManager.OnDigitsChanged -= Singleton<TeacherPro.Lessons.LessonManager>.I.OnDigitsChanged;
                eManager.OnGetStat -= Singleton<TeacherPro.Lessons.LessonManager>.I.SetTestClassStat;
                eManager.OnGetSummary -= Singleton<TeacherPro.Lessons.LessonManager>.I.SetTestClassSummary;
            }
        }

        public override void Open()
        {
            base.Open();
            Singleton<TProUIManager>.I.OpenPanel<PreGamePanel>(true);
        }
    }
}
