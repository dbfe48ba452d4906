/*
 * Shows one theme as a header that expands into a list of lesson buttons. The first expansion
 * builds the buttons and uses saved copies of lessons where they exist. Each later expansion, and
 * each UpdateContent call, applies the saved progress again: it unlocks saved lessons, colours
 * finished ones and unlocks the next lesson once all of them are finished.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ThemeItem : MonoBehaviour
{
    [SerializeField]
    private ThemeItemJson themeItemJson;
    [SerializeField]
    private TextMeshProUGUI themeTxt;
    [SerializeField]
    private Transform contentLessons;
    [SerializeField]
    private LessonButton prefabLesson;

    public void SetItemJson(ThemeItemJson itemJson)
    {
        themeItemJson = itemJson;
        if (itemJson != null)
            SetValues();
    }
    public void SetValues()
    {
        themeTxt.text = themeItemJson.name;
    }
    public void SetActiveContent()
    {
        // Toggles visibility. Collapsing returns early, so buttons are built and refreshed only
        // when the list opens.
        contentLessons.gameObject.SetActive(!contentLessons.gameObject.activeSelf);
        if (!this.contentLessons.gameObject.activeSelf)
            return;

        // Buttons are created once, on the first opening, while the container still has no
        // children.
        if (this.contentLessons.gameObject.activeSelf && this.contentLessons.transform.childCount < 1)
        {
            CreateLessons();
        }
        UpdateLessonsButtons();
        LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)transform.parent.transform);
    }
    private void CreateLessons()
    {
        for (int i = 0; i < this.themeItemJson.lessons.Count; i++)
        {
            LessonButton lessonBtn = Instantiate(prefabLesson, contentLessons);
            Lesson lesson = themeItemJson.lessons[i];
            lesson = TryLoadLessonsSaves(themeItemJson.lessons[i]);

            lessonBtn.Lesson = lesson;
        }
    }
    static Lesson TryLoadLessonsSaves(Lesson lessonCheck)
    {
        Lesson lesson;
        // The lookup uses the list's equality check on Lesson. When there are no saves, or no
        // match, the theme's own lesson is used.
        if (Singleton<SaveLoadLessonsProgress>.I.lessons != null)
        {
            if (Singleton<SaveLoadLessonsProgress>.I.lessons.Contains(lessonCheck))
            {
                var savedIndex = Singleton<SaveLoadLessonsProgress>.I.lessons.IndexOf(lessonCheck);
                lesson = Singleton<SaveLoadLessonsProgress>.I.lessons[savedIndex];
            }
            else
                lesson = lessonCheck;
        }
        else
            lesson = lessonCheck;

        return lesson;
    }
    private void UpdateLessonsButtons()
    {
        List<Lesson> savesLessons = Singleton<SaveLoadLessonsProgress>.I.lessons;
        LessonButton[] buttons = contentLessons.GetComponentsInChildren<LessonButton>();
        if (savesLessons == null)
        {
            // With no saved progress, only the first button is unlocked.
            buttons[0].SetActiveButton();
            return;
        }

        List<Lesson> activatedLesson = new();
        
        // Keeps only the saved lessons whose name matches a button in this theme, so saves from
        // other themes are ignored.
        for (int i = 0; i < savesLessons.Count; i++)
        {
            foreach (var button in buttons)
            {
                if (button.Lesson.name == savesLessons[i].name)
                {
                    activatedLesson.Add(savesLessons[i]);
                    break;
                }
            }            
        }

        for (int i = 0; i < buttons.Length; i++)
        {
            var index = activatedLesson.IndexOf(buttons[i].Lesson);
            if (index != -1)
            {
                buttons[i].SetActiveButton();
                if (activatedLesson[index].isOver)
                {
                    buttons[i].SetColor();
                }
            }
        }
        // All also returns true for an empty list, so a theme with no matching saves still unlocks
        // its first locked button. For example, with three lessons where the first two are saved
        // and finished, the third button is unlocked and saved, then the method returns.
        if(activatedLesson.All(l => l.isOver))
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                if (buttons[i].IsButtonInteractable() == false)
                {
                    buttons[i].SetActiveButton();
                    Singleton<SaveLoadLessonsProgress>.I.SaveLesson(buttons[i].Lesson);
                    return;
                }
            }
        }
    }
    public void UpdateContent()
    {
        if (this.contentLessons.gameObject.activeSelf)
            UpdateLessonsButtons();
    }
}
