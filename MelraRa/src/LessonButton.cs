/*
 * Binds a lesson to a UI button. Assigning Lesson sets the child label and the click handler, and
 * a click hands the lesson to LessonsController and closes the choose-lesson window.
 */
using UnityEngine;
using UnityEngine.UI;

public class LessonButton : MonoBehaviour
{
    [SerializeField]
    private Lesson lesson;

    [SerializeField]
    private Button button;

    public Lesson Lesson
    {
        get { return lesson; }

        set
        {
            lesson = value;
            GetComponentInChildren<Text>().text = value.name;
            // Each assignment adds another listener, so setting Lesson twice makes one click run
            // ChooseLesson twice.
            button.onClick.AddListener(() => ChooseLesson());
        }
    }

    public void SetActiveButton()
    {
        button.interactable = true;
    }

    public bool IsButtonInteractable()
    {
        return button.interactable;
    }

    public void SetColor()
    {
        var colors = button.colors;
        colors.normalColor = new Color(68.0f / 255.0f, 222.0f / 255.0f, 205.0f / 255.0f);// 44DECD
        button.colors = colors;
    }

    public void ChooseLesson()
    {
        Singleton<LessonsController>.I.Lesson = lesson;
        Singleton<UIChooseLesson>.I.leanWindow.TurnOff();
    }
}
