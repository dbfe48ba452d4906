/*
 * Runs the school scene. On start it records the active scene, listens for scene unloading and
 * applies the saved sound and voice volumes to the lesson panel and the audio controller. Pause
 * and Continue set the shared isPaused flag and Time.timeScale. OnUnload and OnExit are static
 * callbacks that are set to null right after they are invoked, so each subscription fires once.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SchoolSceneManager : Singleton<SchoolSceneManager>
{
    public static bool isPaused = false;
    public static System.Action OnUnload = null;
    public static System.Action OnExit = null;

    private Scene _schoolScene;

    private void OnApplicationQuit()
    {
        OnExit?.Invoke();
        OnExit = null;
    }

    public override void Start()
    {
        // Stored so that OnSceneUnloaded can tell this scene apart from other scenes that unload.
        _schoolScene = SceneManager.GetActiveScene();
        SceneManager.sceneUnloaded += OnSceneUnloaded;

        var settings = Singleton<LessonCache>.I.LoadAppSettings();

        // The null-conditional skips the sliders when no panel instance is returned, but the audio
        // controller on the next line is called without that check.
        Singleton<UILessonPanel>.I?.SetAudioSliders(settings.soundsVolume, settings.voiceVolume);
        Singleton<LessonsController>.I.controlAudio.SetAudioSettings(settings.soundsVolume, settings.voiceVolume);
    }

    public void Pause()
    {
        isPaused = true;
        Singleton<LessonsController>.I.controlAudio.Pause();
        // A time scale of 0 stops time-scaled updates and animations until Continue sets it back
        // to 1.
        Time.timeScale = 0;
    }

    public void Continue()
    {
        isPaused = false;
        Singleton<LessonsController>.I.controlAudio.Pause();
        Time.timeScale = 1;
    }

    public void GoHomework(System.Action callback = null)
    {
        // подписываемся на событие выполнения метода
        if (callback != null) {
            Session.OnMainSceneLoadedCallback += new System.Action(() => {
                // выполняем переданный метод
                callback();
            });
        }
        
        Singleton<Session>.I.LoadGameScene();
    }

    public void Quit()
    {
        Utils.DebugEx.Log("Quit App", "");
        Application.Quit();
    }


    public void UnloadScene()
    {
        var activeScene = SceneManager.GetActiveScene();
        
        Singleton<Session>.I.LogOut();
        SceneManager.UnloadSceneAsync(activeScene);

        OnUnload?.Invoke();
        OnUnload = null;
    }

    private void OnSceneUnloaded(Scene current)
    {
        if(current == _schoolScene)
        {
            OnUnload?.Invoke();
            OnUnload = null;

            // !БАГ! Каждый раз при загрузке Школы добавлялся новый обработчик
            SceneManager.sceneUnloaded -= OnSceneUnloaded;
        }
    }
}
