/*
 * Confirmation panel for leaving. On open it shows lesson-exit or app-exit text depending on
 * whether a lesson is running, and its confirm button closes the lesson menu window and then quits
 * the innermost active context.
 */
using UnityEngine;
using UnityEngine.UI;

public class EscPanel : Panel
{
    [SerializeField] GameObject escPanel;
    [SerializeField] GameObject textEscLesson;
    [SerializeField] GameObject textEscApp;

    [SerializeField] Lean.Gui.LeanButton escBtn;
    [SerializeField] Lean.Gui.LeanButton noBtn;

    private void Awake()
    {
        escBtn.OnClick.AddListener(() => 
        {
            UILessonPanel.I.menuLeanWindow.TurnOff();
            Quit();
        });
    }

    public override void Open()
    {
        base.Open();
        SetEscPanelText();
    }     
    
    private void SetEscPanelText()
    {   
        // NoInstance is checked first, so LessonsController.I is read only when the controller
        // exists; outside a lesson scene the app-exit text is shown.
        bool isLessonRunning = !LessonsController.NoInstance() && LessonsController.I.inLesson;
        textEscLesson.SetActive(isLessonRunning);
        textEscApp.SetActive(!isLessonRunning);
    }    
    public void Quit()
    {
        // Exit goes one level up: a running lesson ends as not completed, else the school scene
        // quits, else the whole session quits.
        if(LessonsController.CheckInstance() && LessonsController.I.inLesson)
        {
            LessonsController.I.EndLesson(false);
        }
        else if(SchoolSceneManager.CheckInstance())
        {
            SchoolSceneManager.I.Quit();
        }
        else
        {
            Session.I.Quit();
        }
    }
}
