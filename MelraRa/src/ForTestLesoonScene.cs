/*
 * Sets up a lesson test scene. Unless Session.CheckInstance(true) returns true, it applies the
 * chosen language, spawns the lesson panel on the canvas and hands the panel's loader to the
 * downloader.
 */
using UnityEngine;
using UnityEngine.UI;

public class ForTestLesoonScene : MonoBehaviour
{
    public UILessonPanel uiLessonPanelPrefab;
    public Canvas canvas;
    public LessonDownloader lessonDownloader;
    public SystemLanguage language;

    private void Start()
    {
        if (Session.CheckInstance(true)) return;

        Session.Language = language;
        Session.InvokeChangeLanguage();

        var uiLessonPanelPrefabClone = Instantiate(uiLessonPanelPrefab, canvas.transform);
        lessonDownloader.loader = uiLessonPanelPrefabClone.loader;
        UIChooseLesson.I.Init();
    }
}
