/*
 * Fills a scroll content area with lesson buttons. In teacher mode the buttons come from the
 * lessons folder; otherwise theme items come from the lesson downloader. Init runs once per visit
 * to the SorobanSchool scene and hooks window opening, language changes and scene unload. The
 * static isCreatedLessons flag stops a second build until DeletePrefabs or the unload handler
 * resets it. Finished lessons are highlighted, and the first button that is still locked is
 * unlocked.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Api;
using Cysharp.Threading.Tasks;
using Lean.Transition;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Debug = UnityEngine.Debug;

public class UIChooseLesson : Singleton<UIChooseLesson>
{
    [SerializeField]
    bool useTheme = true;
    [SerializeField]
    GameObject prefabLesson;
    [SerializeField]
    ThemeItem prefabTheme;
    [SerializeField]
    Transform content;

    public Lean.Gui.LeanWindow leanWindow;

    public static bool isCreatedLessons;

    void OnLevelWasLoaded(int level)
    {
        // Loading any other scene clears _init, so Init runs again when the school scene returns.
        if (UnityEngine.SceneManagement.SceneManager.GetSceneByName("SorobanSchool").buildIndex == level)
        {
            Init();
        }
        else
        {
            _init = false;
        }
    }

    void OnEnable()
    {
        if (UnityEngine.SceneManagement.SceneManager.GetSceneByName("SorobanSchool").isLoaded)
        {
            Init();
        }
    }

    bool _init = false;

    public void Init()
    {
        if (_init) return;
        _init = true;
        DebugEx.Log("UIChooseLesson Init");

        SchoolSceneManager.OnUnload += delegate {
            isCreatedLessons = false;
        };
        
        leanWindow = GetComponentInParent<Lean.Gui.LeanWindow>();

        // The same callback is set again on rebuild.
        SaveLoadLessonsProgress.afterSave = CheckButtons;

        CheckLessonTypeandCreatePref();

        // Each time the window opens, every theme item refreshes its content.
        leanWindow.OnOn.AddListener(delegate
        {
            CheckContentInThemes();
        });
        // A language change destroys the list and builds it again with new names.
        Session.OnLanguageChange += delegate
        {
            CreateNewLanguagePrefabs();
        };
    }

    void CreateNewLanguagePrefabs()
    {
        DeletePrefabs();

        SaveLoadLessonsProgress.afterSave = CheckButtons;

        CheckLessonTypeandCreatePref();
    }
    
    public void CheckLessonTypeandCreatePref()
    {
	    if (LessonsController.I.isTeacherMode)
	    {
		    CreatePrefabs(TeacherApp.I.LoadLessonsFolder());
	    }
	    else
	    {
		    StartCoroutine(CreatePrefabsCoroutine());
	    }
    }

    IEnumerator CreatePrefabsCoroutine()
    {
	    if (!isCreatedLessons)
	    {
		    // The flag is set before the asynchronous request so that a second call cannot start a
		    // duplicate build while the first is pending.
		    isCreatedLessons = true;
		    LessonDownloader.I.GetLessonsCount(CreateThemePrefabs);
	    }
	    yield break;
    }

    void CreatePrefabs(List<Lesson> lessons)
    {
	    List<Lesson> readyLessons = new();
	    // With no saved progress readyLessons becomes null, and only the first button is made
	    // interactable.
	    if (SaveLoadLessonsProgress.I.lessons != null)
	    {
		    readyLessons = SaveLoadLessonsProgress.I.lessons.Where(l => l.isOver).ToList();
	    }
	    else readyLessons = null;

	    List<Button> buttons = new();
	    for (int i = 0; i < lessons.Count; i++)
	    {
		    GameObject new_prefab_lesson = Instantiate(prefabLesson, content);
		    new_prefab_lesson.GetComponentInChildren<Text>().text = lessons[i].name;
		    Button button = new_prefab_lesson.GetComponentInChildren<Button>();
		    buttons.Add(button);

		    // Declared inside the loop so each click listener captures its own lesson.
		    Lesson tempLesson = new();

		    tempLesson = TryLoadLessonsSaves(lessons[i]);

		    if (readyLessons != null)
		    {
			    if (readyLessons.Contains(tempLesson)) SetActiveButton(button);
		    }
		    else if (i == 0)
			    button.interactable = true;

		    button.onClick.AddListener(delegate
		    {
			    ChooseLesson(tempLesson);
		    });
	    }

	    if (readyLessons != null)
	    {
		    // Unlocks the first button left non-interactable after the finished ones. For lessons
		    // A, B, C with only A finished, A is highlighted and B is unlocked.
		    for (int i = 0; i < buttons.Count; i++)
		    {
			    if (!buttons[i].interactable)
			    {
				    buttons[i].interactable = true;
				    break;
			    }
		    }
	    }
    }

    /// <summary>
    /// Prefers the saved progress entry that matches the lesson, and otherwise returns the lesson
    /// as given.
    /// </summary>
    static Lesson TryLoadLessonsSaves(Lesson lessonCheck)
    {
	    Lesson tempLesson;
	    if (SaveLoadLessonsProgress.I.lessons != null)
	    {
		    if (SaveLoadLessonsProgress.I.lessons.Contains(lessonCheck))
		    {
			    var index = SaveLoadLessonsProgress.I.lessons.IndexOf(lessonCheck);
			    tempLesson = SaveLoadLessonsProgress.I.lessons[index];
		    }
		    else
		    {
			    tempLesson = lessonCheck;
		    }
	    }
	    else
	    {
		    tempLesson = lessonCheck;
	    }
	    return tempLesson;
    }

    void CreatePrefabs(List<string> names)
    {
        if (!isCreatedLessons)
        {
            isCreatedLessons = true;

            for (int i = 0; i < names.Count; i++)
            {
                GameObject new_prefab_lesson = Instantiate(prefabLesson, content);
                new_prefab_lesson.GetComponentInChildren<Text>().text = names[i];
                Button button = new_prefab_lesson.GetComponentInChildren<Button>();
                // A per-iteration copy, so each listener opens its own name.
                var tempName = names[i];
                button.interactable = true;
                button.onClick.AddListener(delegate
                {
                    ChooseLesson(tempName);
                });
            }
        }
    }

    void CreateThemePrefabs(List<ThemeItemJson> list)
    {
        foreach (var t in list)
        {
            var item = Instantiate(prefabTheme, content);
            item.SetItemJson(t);
        }
    }

    void DeletePrefabs()
    {
        isCreatedLessons = false;

        // Unity destroys objects at the end of the frame, so the children can be enumerated while
        // they are destroyed.
        foreach (Transform tr in content)
        {
            DebugEx.Log(tr.gameObject.name);
            Destroy(tr.gameObject);
        }
    }

    void CheckButtons()
    {
    }

    public void ChooseLesson(Lesson lesson)
    {
        LessonsController.I.Lesson = lesson;
        leanWindow.TurnOff();
    }

    public async void ChooseLesson(string name)
    {
        // The window closes before the lesson load is awaited.
        leanWindow.TurnOff();
        await TeacherApp.I.PickLessonAsync(name);
    }

    static void SetActiveButton(Button button)
    {
        button.interactable = true;
        // Finished lessons get a distinct normal color.
        ColorBlock tmpColor = button.colors;
        tmpColor.normalColor = new Color((float) 0.2666667, (float) 0.8705882, (float) 0.8039216, 1);
        button.colors = tmpColor;
    }
    
    void CheckContentInThemes()
    {
        foreach (var theme in content.GetComponentsInChildren<ThemeItem>())
        {
            theme.UpdateContent();
        }
    }
}
