using Lean.Gui;
using TMPro;
using UnityEngine;

namespace TeacherPro
{
    /// <summary>
    /// Row of one group: title, lesson day and time, and the number of its students; its button opens
    /// the group's lesson page.
    /// </summary>
    public class UIGroup : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI titleText;
        [SerializeField] private TextMeshProUGUI dayText;
        [SerializeField] private TextMeshProUGUI timeText;
        [SerializeField] private TextMeshProUGUI studentsCountText;
        [SerializeField] private LeanButton openBtn;
        [SerializeField] private float lessonMinutes = 45;

        private Group _group;

        public void SetGroup(Group group)
        {
            _group = group;
            titleText.text = group.Title;
            // A text object's name is its language key, so GameHelper.UpdateTextLanguage shows the
            // day in the current language.
            dayText.name = group.GetDayOfWeekText();
            dayText.text = group.GetDayOfWeek();
            timeText.text = group.lesson_time;
            if (group.lessonMinutes <= 0)
                group.lessonMinutes = lessonMinutes;
            UpdateStudentsCount();
            openBtn.OnClick.AddListener(() => Singleton<TProUIManager>.I.OpenGroup(_group));
        }

        public void UpdateStudentsCount()
        {
            studentsCountText.text = TProApp.GetActiveStudentCount(_group).ToString();
        }
    }
}
