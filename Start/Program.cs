// The player's start: the scenes with the root classes each holds, the first scene, and the loop with the typed commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AR;
using MelraRa;
using MelraRa.ObnoLio;
using MelraRa.UI;
using MelraRa.Utils;
using School;
using TeacherPro;
using TeacherPro.Lessons;
using TeacherPro.Pages;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

static class Program
{
    // The default village scene (AssetLoader.defaultScene): the bundles here hold no scene.
    internal const string Village = "Village";

    static int Main()
    {
        // The student app's first scene: the app-wide objects. Session.Start then loads "main".
        EngineHost.RegisterScene("Boot", typeof(SceneValues), typeof(Session), typeof(UIPublicPanel), typeof(PopupController), typeof(UIConfirmPanel),
            typeof(AudioController), typeof(UIPrimeController), typeof(DBManager), typeof(SocialManager), typeof(ESManager), typeof(ESScanner),
            typeof(ESMonitor), typeof(ErrorReporting), typeof(InAppReviewManager), typeof(FirebaseHelper), typeof(SystemInfoLogger));
        EngineHost.RegisterScene("main", typeof(BackgroundChanger));
        EngineHost.RegisterScene("Soroban", typeof(SceneCamera), typeof(DisplayController), typeof(GameSelection), typeof(GameTypeIndicator),
            typeof(GuessNumber), typeof(SorobanAnimator), typeof(TableManager), typeof(SimpleGameManager), typeof(TutorialManager),
            typeof(SceneLoader), typeof(SkinManager), typeof(UIThemesManager), typeof(ThemesGear), typeof(TreeTrigger));
        EngineHost.RegisterScene(Village, typeof(BuildingConstructController), typeof(BuildingBonusProvider), typeof(ChestController),
            typeof(ChestBeadsDisplay), typeof(BuildingSigns), typeof(CameraManager), typeof(AtmLoader), typeof(IdleToWalker), typeof(QuestController),
            typeof(VillagerTrajectoryManager), typeof(WeatherController), typeof(ExitBuildingSpawnPoint), typeof(SchoolSign));
        EngineHost.RegisterScene("HouseInterior", typeof(BuildingInteriorController), typeof(BuildingInteriorLoader), typeof(UIHouseInterior),
            typeof(BuildingCameraControl));
        EngineHost.RegisterScene("Map", typeof(SceneCamera), typeof(MapItem));
        EngineHost.RegisterScene("SorobanSchool", typeof(NewRoomController), typeof(RoomController), typeof(AbacusNew), typeof(CatBehaviorManager),
            typeof(LessonsController), typeof(LessonCache), typeof(LessonDownloader), typeof(SchoolSceneManager), typeof(SaveLoadLessonsProgress),
            typeof(TeacherApp), typeof(StatRequest));
        EngineHost.RegisterScene("AR", typeof(PuzzleManager), typeof(ScreenshotHelper), typeof(StopAutoAddVuforia), typeof(TrackableEventHandler));
        EngineHost.RegisterScene("SchoolWifi", typeof(WiFiSetup), typeof(UIController), typeof(SetupPages));
        EngineHost.RegisterScene("TeacherWiFi", typeof(WiFiSetup), typeof(UIController), typeof(SetupPages));
        // The teacher program's own scene.
        EngineHost.RegisterScene("TeacherPro", typeof(SceneValues), typeof(Session), typeof(PopupController), typeof(UIConfirmPanel), typeof(AudioController),
            typeof(ESManager), typeof(ESScanner), typeof(ESMonitor), typeof(ErrorReporting), typeof(LessonManager), typeof(ESInput),
            typeof(QuavivexAnimationHelper), typeof(SkinManager), typeof(SceneCamera), typeof(TProUIManager));

        // The build's StreamingAssets (the bundled database), as an installed player has them.
        foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "StreamingAssets")))
            File.Copy(file, Path.Combine(Application.streamingAssetsPath, Path.GetFileName(file)), true);
        if (Session.IS_TEACHER_APP)
            EngineHost.ProductName = "Quavivex Teacher Pro";
        EngineHost.Boot(Session.IS_TEACHER_APP ? "TeacherPro" : "Boot");
        return EngineHost.Run(Console.In);
    }
}

// The values a scene's file gives its objects and the jobs cannot run without. As the scene's first root,
// its Awake runs while the other roots are still inactive.
sealed class SceneValues : MonoBehaviour
{
    void Awake()
    {
        var scene = gameObject.scene;
        switch (scene.name)
        {
            case "Boot":
                AppObjects();
                // The first scene's objects sit under the persistent Session object.
                foreach (var root in scene.GetRootGameObjects())
                    DontDestroyOnLoad(root);
                var session = Find<Session>();
                session.AssetLoader.defaultScene.ScenePath = "Assets/AssetsDefault/" + Program.Village + ".unity";
                // The statistics object beside Session is found by its tag.
                session._newStat.gameObject.tag = "NewStat";
                var prime = Find<UIPrimeController>();
                // The screens are saved hidden; the empty panel holds an image.
                foreach (Transform panel in prime.transform)
                    panel.gameObject.SetActive(false);
                prime.emptyPanel.gameObject.AddComponent<Image>();
                break;
            case "TeacherPro":
                AppObjects();
                // The teacher UI's pages and panels (looked up by type in these lists) and its windows; the offline panel is saved hidden.
                var ui = Find<TProUIManager>();
                ui.offlinePanel.gameObject.SetActive(false);
                Set(ui, "pages", Children<TeacherPro.Page>(ui.transform, typeof(AuthPage), typeof(MenuPage), typeof(LessonPage)));
                Set(ui, "panels", Children<TeacherPro.Panel>(ui.transform, typeof(GroupsPanel), typeof(SchoolsPanel), typeof(StudentsPanel), typeof(AbacusPanel),
                    typeof(HelpPanel), typeof(SettingsPanel), typeof(StatPanel), typeof(GameSettingsPanel), typeof(PreGamePanel), typeof(GamePanel), typeof(StatGamePanel)));
                Children<Window>(ui.windowsParent, typeof(StartWind), typeof(SettingsWind), typeof(GroupWind), typeof(AddGuestWind), typeof(EndLessonWind),
                    typeof(LessonContinueWind), typeof(SetAbacusToStudWind), typeof(ErrorReportingWindow));
                // The scene's one AssetLoader: the helper switches it to the built-in character, whose animation lengths Session reads
                // from it; the character's one skin (a prefab: under an inactive holder) holds the animator.
                Find<QuavivexAnimationHelper>().assetLoader = Find<Session>().AssetLoader;
                var prefabs = new GameObject("Prefabs");
                prefabs.SetActive(false);
                Set(Find<SkinManager>(), "skinPrefabs", new List<GameObject> { Child(prefabs.transform, typeof(SorobanAnimator)).gameObject });
                // The camera's place lists, one per SceneCameraPlace, hold no place: the camera stays.
                Set(Find<SceneCamera>(), "cameraPlaces", Enum.GetValues(typeof(SceneCameraPlace)).Cast<object>().Select(_ => new CameraPlaces()).ToArray());
                GameSettings(Find<GameSettingsPanel>());
                break;
        }
    }

    // The teacher's exercise settings: a panel per game that it builds a sequence for, the simple topics (a button's grandparent
    // and own name make its topic, "S4"), and the hint times and number limits offered.
    static void GameSettings(GameSettingsPanel panel)
    {
        var type = typeof(GameSettingsPanel).Assembly.GetType("TeacherPro.GamePanelType");
        var games = Array.CreateInstance(type, 4);
        var gameTypes = new[] { GameType.Ded, GameType.Add, GameType.Sub, GameType.Mult };
        for (var i = 0; i < gameTypes.Length; i++)
        {
            var game = Activator.CreateInstance(type, true);
            type.GetField("gameType").SetValue(game, gameTypes[i]);
            type.GetField("panels").SetValue(game, new GameObject[0]);
            type.GetField("settings").SetValue(game, new GameObject[0]);
            games.SetValue(game, i);
        }
        Set(panel, "games", games);
        var group = new GameObject("S");
        group.transform.SetParent(panel.transform, false);
        var levels = new GameObject("levels");
        levels.transform.SetParent(group.transform, false);
        foreach (var level in new[] { "2", "3", "4", "5" })
            new GameObject(level).transform.SetParent(levels.transform, false);
        foreach (Transform level in levels.transform)
            level.gameObject.AddComponent<Panels.GameSettingsPanel.TopicButton>();
        panel._themeButtonsGroups = new[] { group.AddComponent<Panels.GameSettingsPanel.ThemeButtonGroup>() };
        panel._themeButtonsGroups[0].themeType = ThemeType.Simple;
        panel.hintDropdown.AddOptions(new List<string> { "0", "0.5", "1", "2", "3" });
        panel.opnumDropdown.AddOptions(new List<string> { "0", "50", "100" });
    }

    // Both programs' first scene.
    static void AppObjects()
    {
        // Session holds the scene's EventSystem.
        Child(Find<Session>().transform, typeof(EventSystem));
        // The AudioController object holds the listener and the beep source.
        var audio = Find<AudioController>().gameObject;
        audio.AddComponent<AudioListener>();
        audio.AddComponent<AudioSource>();
        // The monitor's event icons: one sprite per event type, named after it.
        Find<ESMonitor>().eventSprites = Enum.GetNames(typeof(MonitorEventType)).Select(n => new EventIcon { icon = new Sprite { name = n.ToLower() } }).ToArray();
    }

    static T Find<T>() where T : Object => FindObjectOfType<T>(true);

    static List<T> Children<T>(Transform parent, params Type[] types) where T : Component => types.Select(t => (T)Child(parent, t)).ToList();

    static Component Child(Transform parent, Type type)
    {
        var go = new GameObject(type.Name);
        go.transform.SetParent(parent, false);
        return go.AddComponent(type);
    }

    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
}
