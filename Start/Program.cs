// The player's start: the scenes with the root classes each holds, the first scene, and the loop with the typed commands.
using System;
using System.Collections.Generic;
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
        EngineHost.RegisterScene("Soroban", typeof(SceneValues), typeof(SceneCamera), typeof(DisplayController), typeof(GameSelection), typeof(GameTypeIndicator),
            typeof(GuessNumber), typeof(SorobanAnimator), typeof(TableManager), typeof(TutorialManager),
            typeof(SceneLoader), typeof(SkinManager), typeof(UIThemesManager), typeof(ThemesGear), typeof(TreeTrigger), typeof(UISkipAnimation), typeof(CatBehaviorManager), typeof(NewRoomController));
        EngineHost.RegisterScene(Village, typeof(SceneValues), typeof(BuildingConstructController), typeof(BuildingBonusProvider), typeof(ChestController),
            typeof(ChestBeadsDisplay), typeof(BuildingSigns), typeof(CameraManager), typeof(AtmLoader), typeof(IdleToWalker), typeof(QuestController),
            typeof(VillagerTrajectoryManager), typeof(WeatherController), typeof(ExitBuildingSpawnPoint), typeof(SchoolSign), typeof(Billiard.Bounds));
        EngineHost.RegisterScene("HouseInterior", typeof(SceneValues), typeof(BuildingInteriorController), typeof(BuildingInteriorLoader), typeof(UIHouseInterior),
            typeof(BuildingCameraControl));
        EngineHost.RegisterScene("Map", typeof(SceneCamera), typeof(MapItem));
        // The classroom's teacher (SorobanAnimator) comes out of the Ded bundle in the player; the bundles here hold no asset.
        EngineHost.RegisterScene("SorobanSchool", typeof(SceneValues), typeof(NewRoomController), typeof(RoomController), typeof(AbacusNew), typeof(CatBehaviorManager),
            typeof(LessonsController), typeof(LessonCache), typeof(LessonDownloader), typeof(SchoolSceneManager), typeof(SaveLoadLessonsProgress),
            typeof(TeacherApp), typeof(StatRequest), typeof(SorobanAnimator), typeof(UISkipAnimation), typeof(SkinManager));
        EngineHost.RegisterScene("AR", typeof(SceneValues), typeof(SceneCamera), typeof(PuzzleManager), typeof(UI.UICardStatPanel), typeof(ScreenshotHelper),
            typeof(StopAutoAddVuforia), typeof(TrackableEventHandler));
        EngineHost.RegisterScene("SchoolWifi", typeof(SceneValues), typeof(WiFiSetup), typeof(UIController), typeof(SetupPages));
        EngineHost.RegisterScene("TeacherWiFi", typeof(SceneValues), typeof(WiFiSetup), typeof(UIController), typeof(SetupPages));
        // The teacher program's own scene.
        EngineHost.RegisterScene("TeacherPro", typeof(SceneValues), typeof(Session), typeof(PopupController), typeof(UIConfirmPanel), typeof(AudioController),
            typeof(ESManager), typeof(ESScanner), typeof(ESMonitor), typeof(ErrorReporting), typeof(LessonManager), typeof(ESInput),
            typeof(QuavivexAnimationHelper), typeof(SkinManager), typeof(SceneCamera), typeof(UISkipAnimation), typeof(TProUIManager));

        // The player's runtime holds the code pages: LessonCache reads lesson scripts in code page 1251.
        System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        if (Session.IS_TEACHER_APP)
            EngineHost.ProductName = "Quavivex Teacher Pro";
        EngineHost.Boot(Session.IS_TEACHER_APP ? "TeacherPro" : "Boot");
        return EngineHost.Run(Console.In);
    }
}

// The values a scene's file gives its objects and the jobs cannot run without. As the scene's first root,
// its Awake runs before the other roots wake.
sealed partial class SceneValues : MonoBehaviour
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
                // But the offline panel: it wakes with the scene, so that its singleton is found, and the first screen hides it.
                prime.offlinePanel.gameObject.SetActive(true);
                prime.emptyPanel.gameObject.AddComponent<Image>();
                // The first-launch tutorial's pages, saved hidden, in the order its steps move them on: the game table's highlight,
                // the drill's settings, its numbers (5 s), its answer, its end, the village and walk buttons' highlights, the walk
                // and the last page. The try-again page is saved hidden.
                var tutorial = prime.tutorialPanel;
                Set(tutorial, "tutorialPanels", new[] { typeof(UITutorialGameSelection), typeof(Image), typeof(Image), typeof(Image), typeof(Image),
                    typeof(UITutorialGoVillage), typeof(UITutorialGoWalk), typeof(Image), typeof(Image) }.Select(t => Child(tutorial.transform, t).gameObject).ToArray());
                foreach (var page in Get<GameObject[]>(tutorial, "tutorialPanels").Append(Get<GameObject>(tutorial, "tryAgainPanel")))
                    page.SetActive(false);
                // The lesson's "clear the abacus" window shows its prompt in a text.
                Child(prime.lessonPanel.nullifyLeanWindow.transform, typeof(TMPro.TextMeshProUGUI));
                // The profile list: a scroll view whose content lays out the toggles made from the prefab.
                var auth = prime.authorizationPanel;
                ((ScrollRect)Child(Get<RectTransform>(auth, "userSelectionPanel"), typeof(ScrollRect))).content.gameObject.AddComponent<VerticalLayoutGroup>();
                var toggle = Get<Transform>(auth, "userTogglePrefab").gameObject;
                toggle.AddComponent<Toggle>();
                toggle.AddComponent<UIUserAuthToggle>();
                toggle.AddComponent<ProfileToggleWiring>();
                SettingsOverlay(Find<UIPublicPanel>());
                prime.buildingConstructPanel.gameObject.AddComponent<UISkinSelectionPanel>();
                DrillPanels(prime);
                PupilPanels(prime);
                VillagePanels(prime);
                SchoolPanels(prime);
                break;
            case "Soroban":
                // The camera's places: one per SceneCameraPlace, each a child transform.
                var camera = Find<SceneCamera>();
                Set(camera, "cameraPlaces", Enum.GetNames(typeof(SceneCameraPlace)).Select(n =>
                {
                    var pair = new RatioPlacePair();
                    Set(pair, "place", new GameObject(n).transform);
                    var places = new CameraPlaces();
                    Get<List<RatioPlacePair>>(places, "ratio2places").Add(pair);
                    return places;
                }).ToArray());
                // The game items, in the order ToggleStandard gates them (index 3 from topic 53, index 5 the olympiad).
                var games = Find<GameSelection>();
                games.standardGames = new[] { GameType.PlusMinus, GameType.Plus, GameType.Minus, GameType.Multiply, GameType.GuessNumber, GameType.Olympic }
                    .Select(t =>
                    {
                        var item = Child(games.transform, typeof(GameSelectionItem));
                        item.name = t.ToString();
                        Set(item, "type", t);
                        return (GameSelectionItem)item;
                    }).ToArray();
                // The map's item, after those that ToggleStandard gates by their index.
                var map = Child(games.transform, typeof(GameSelectionItem));
                map.name = "Map";
                Set(map, "type", GameType.Map);
                games.standardGames = games.standardGames.Append((GameSelectionItem)map).ToArray();
                DrillTable(games);
                HomeworkRoom(camera);
                Skins();
                // The scene's camera; the display that a quest looks up by name.
                camera.gameObject.AddComponent<Camera>().tag = "MainCamera";
                Find<DisplayController>().name = "Display";
                // The cat idles until a walk, which switches it to following.
                Get<CatFollowPlayer>(Find<CatBehaviorManager>(), "catFollowPlayer").enabled = false;
                break;
            case Program.Village:
                Village();
                break;
            case "HouseInterior":
                HouseInterior();
                break;
            case "SorobanSchool":
                School();
                // The skin manager's skins, which the classroom's character is put in.
                Skins();
                break;
            case "AR":
                Places(Find<SceneCamera>());
                Jigsaw(Find<PuzzleManager>().jigsaw);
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
                TeacherScene(ui);
                break;
            case "SchoolWifi":
            case "TeacherWiFi":
                SetupWizardPages();
                break;
        }
    }

    // The settings overlay: the audio type toggles (told apart by name), the language codes of the panel's own map,
    // and each control's handler.
    static void SettingsOverlay(UIPublicPanel panel)
    {
        var group = Get<ToggleGroup>(panel, "audioTypeToggle");
        foreach (var name in new[] { "ToneToggle", "TextToggle" })
        {
            var toggle = (Toggle)Child(group.transform, typeof(Toggle));
            toggle.name = name;
            toggle.group = group;
            toggle.onValueChanged.AddListener(panel.OnAudioTypeChange);
        }
        var language = Get<TMPro.TMP_Dropdown>(panel, "languageDropdown");
        language.AddOptions(Get<Dictionary<string, SystemLanguage>>(panel, "languageDict").Keys.ToList());
        language.onValueChanged.AddListener(_ => panel.OnLanguageChange(language));
        Get<Slider>(panel, "soundSlider").onValueChanged.AddListener(panel.OnSoundSliderChange);
        Get<Toggle>(panel, "hintToggle").onValueChanged.AddListener(panel.OnHintToggle);
        Get<Toggle>(panel, "animationToggle").onValueChanged.AddListener(_ => panel.OnShowAnimation());
        Get<Toggle>(panel, "voicesToggle").onValueChanged.AddListener(_ => panel.OnEnableVoices());
        Get<Toggle>(panel, "vsyncToggle").onValueChanged.AddListener(_ => panel.OnVSync());
        Get<Toggle>(panel, "fullScreenToggle").onValueChanged.AddListener(_ => panel.OnFullScreen());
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
        var monitor = Find<ESMonitor>();
        monitor.eventSprites = Enum.GetNames(typeof(MonitorEventType)).Select(n => new EventIcon { icon = new Sprite { name = n.ToLower() } }).ToArray();
        // The monitor's all-logs toggle is saved on: a device's log line goes to the log view, which has no row to match until one is opened.
        monitor.allLogsToggle.isOn = true;
    }

    // The Wi-Fi setup wizard's pages under SetupPages (most are internal to the project, so named here), linked as
    // the hotspot (Blue) setup walks them; the pages that fetch their content when shown refresh.
    static void SetupWizardPages()
    {
        var pages = Find<SetupPages>();
        var p = new[] { "StartPage", "CheckWIFIPage", "ESSelectPage", "WiFiSelectPage", "PasswordPage", "WifiCheck", "FinishPage", "FinishReport" }
            .ToDictionary(n => n, n =>
            {
                // Saved hidden, as is the password page's QR scanner.
                var go = new GameObject(n);
                go.SetActive(false);
                go.transform.SetParent(pages.transform, false);
                return go.AddComponent(typeof(SetupPages).Assembly.GetType("MelraRa.UI." + n));
            });
        ((Component)p["PasswordPage"].GetType().GetField("qrScanner").GetValue(p["PasswordPage"])).gameObject.SetActive(false);
        Set(pages, "startPage", p["StartPage"]);
        Set(p["CheckWIFIPage"], "nextPageContainer", p["ESSelectPage"]);
        Set(p["ESSelectPage"], "altNextPage", p["WiFiSelectPage"]);
        // The green setup goes from the abacus list to the finish page.
        Set(p["ESSelectPage"], "nextPage", p["FinishPage"]);
        Set(p["PasswordPage"], "nextPage", p["WifiCheck"]);
        Set(p["WifiCheck"], "previousPage", p["PasswordPage"]);
        Set(p["WifiCheck"], "successPage", p["FinishPage"]);
        foreach (var n in new[] { "ESSelectPage", "WiFiSelectPage", "PasswordPage", "WifiCheck", "FinishPage" })
            Set(p[n], "isRefresh", true);
    }

    static T Find<T>() where T : Object => FindObjectOfType<T>(true);

    static List<T> Children<T>(Transform parent, params Type[] types) where T : Component => types.Select(t => (T)Child(parent, t)).ToList();

    static Component Child(Transform parent, Type type)
    {
        var go = new GameObject(type.Name);
        go.transform.SetParent(parent, false);
        return go.AddComponent(type);
    }

    static T Get<T>(object target, string field) =>
        (T)target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);

    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(target, value);
}

// The profile toggle prefab's persistent listener, in each copy: onValueChanged calls UIUserAuthToggle.OnToggle.
sealed class ProfileToggleWiring : MonoBehaviour
{
    void Awake() => GetComponent<Toggle>().onValueChanged.AddListener(_ => GetComponent<UIUserAuthToggle>().OnToggle());
}
