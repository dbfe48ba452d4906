/*
 * Text label that shows LessonManager's remaining lesson time. It rewrites the label on every
 * OnGUI call, using the Text component cached in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using TeacherPro.Lessons;

namespace TeacherPro.UI {
    [RequireComponent(typeof(Text))]
    public class CurrentLessonTimer : MonoBehaviour
    {
        Text _text;

        void Start()
        {
            _text = GetComponent<Text>();
        }

        void OnGUI()
        {
            _text.text = LessonManager.I.GetStringTimer();
        }
    }
}
