/*
 * Holds the signed-in user's session for the whole app: who the user is, their role and limits,
 * saved settings, the auto-homework countdown, and the scene changes between login, main menu,
 * game and school. Startup runs Start, then Init. Init logs out to the main scene and checks the
 * app version, while LoadBundles fetches the asset bundle addresses and hands them to the asset
 * loader. HandleLoginFlow only acts once both the version result and the AutoLogin flag are known.
 * After login, an AuthUser goes through SetUserCredentials and ProfileSelectCallback into
 * LoadGame, LoadGameScene, ApplyBundles, OnGameSceneLoaded and OnMainSceneLoaded. Almost every
 * feature has two paths, picked by IsNewApi: the new one calls the Api classes, the old one posts
 * forms to ApiHelper.OldServerUrl from coroutines on this object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Api;
using Api.Types;
using AR.Utils;
using JetBrains.Annotations;
using Gallerex.Coffee.AssetSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using SimpleJSON;
using Utils;
using CanBeNullAttribute = JetBrains.Annotations.CanBeNullAttribute;
using Debug = UnityEngine.Debug;
using Environment = System.Environment;
using Object = UnityEngine.Object;

/// <summary>
/// Kept alive across scene loads by Awake. Most Request* methods only start a private coroutine on
/// this component, so StopAllCoroutines in ResetSession or ResetAssetCache drops any request still
/// in flight, and its callback never runs.
/// </summary>
public class Session : Singleton<Session>
{
    /// <summary>
    /// Upper topic bound for homework. It is parsed from the school settings topic together with
    /// maxTopicId, and forced to 54 (old API) or 62 (new API) for teachers and graduates.
    /// </summary>
    [NonSerialized] public int MaxHomeworkId;
    [NonSerialized] public bool ArCityEnable;
    /// <summary>
    /// Raised by ProfileSelectCallback with true for a signed-in student and false for a guest. In
    /// the school or teacher app it is cleared after the first raise, so subscribers hear only one
    /// login.
    /// </summary>
    public static event Action<bool> OnPermissionsChange;
    public static event Action OnLogin;
    /// <summary>
    /// The argument is the number of timer segments still left, ceil(time_remainder / game_duration
    /// * homeworkTotalParts). For example, 90 s left of 120 s with 8 parts gives ceil(6.0) = 6.
    /// </summary>
    public static event Action<int> OnHomeworkMapReceived;
    /// <summary>
    /// Raised by AutoHWCountDown only when the remaining segment count drops below the last value
    /// reported, so each segment fires once.
    /// </summary>
    public static event Action<int> OnHomeworkTimerPartUpdated;
    /// <summary>
    /// Raised as soon as a manual homework response is non-empty and not "{}", before its id is
    /// stored and before the caller's callback runs.
    /// </summary>
    public static event Action OnManualHomeworkPartReceived;
    /// <summary>
    /// One-shot hook. OnSchoolLoaded invokes it and then sets it to null, and only in the school
    /// app; in other builds it is never invoked.
    /// </summary>
    public static Action OnSchoolSceneLoadedCallback;
    public static event Action OnLanguageChange;
    public static event Action OnMainSceneLoadedCallback;


    /// <summary>
    /// Invoked by the TestVar3 setter, and only when the value really changes.
    /// </summary>
    public static Action<bool> OnOnlineChanged;
    /// <summary>
    /// Per-set statistics object. LoadAutoHomeworkCrt and RequestWriteAutoHWResult call into it
    /// without a null check, so it must be assigned before auto homework is used.
    /// </summary>
    public NewDataStat _newStat;
    private bool isHomeworkSet;
    public bool IsHomeworkSet
    {
        get => isHomeworkSet;
        set
        {
            // The flag only picks the log colour: red when the value changed, dark green when the
            // same value was written again. The value is stored either way.
            bool flag = isHomeworkSet != value;

            isHomeworkSet = value;
            Utils.DebugEx.Log(StringEx.AddColorTag($"{nameof(isHomeworkSet)} changed: {value}",
                flag ? Color.red : Colors.DarkGreen), "");
        }
    }


    /// <summary>
    /// Set true when a sequence is requested; PlayingStopped clears it.
    /// </summary>
    public bool IsBusyPlaying { get; private set; }
    /// <summary>
    /// Users with status 0, guests, teachers and graduates can use settings. LoadGame requests
    /// school settings only when this is true; otherwise it applies fixed limits. OnMainSceneLoaded
    /// sends users without it straight to the standard games.
    /// </summary>
    public bool SettingsAvailable => (status == 0 || IsGuest || IsTeacher || IsGraduate);
    /// <summary>
    /// Divisor for IsWinStreakBonus. With 5, a bonus is reported at streaks 0, 5, 10 and so on,
    /// because 0 % 5 is also 0.
    /// </summary>
    [SerializeField] private int winStreakNumber;
    /// <summary>
    /// Number of segments the auto-homework timer is split into for the progress events;
    /// ClearAutoHomework also uses it as the starting segment.
    /// </summary>
    [SerializeField] private int homeworkTotalParts;

    [SerializeField] private AssetLoader assetLoader;
    [SerializeField] private EventManager eventManager;

    public EventManager EventManager => eventManager;
    public AssetLoader AssetLoader => assetLoader;
    /// <summary>
    /// Filled by LoadSorobanAnimationLengths with clip name to clip length in seconds; the "Idle"
    /// clip is never included.
    /// </summary>
    public Dictionary<string, float> AnimationLengths { get; private set; }

    #region Server requests

    /// <summary>
    /// Endpoint paths. The request coroutines append them to ApiHelper.OldServerUrl, except the two
    /// bundle paths, which RequestBundlesUrl appends to ApiHelper.serverUrl.
    /// </summary>
    private const string AUTH_URL = "api/authorization";
    private const string DED_ASSET_BUNDLE_URL = "unity/getDedAsset";
    private const string STATIC_ASSET_BUNDLE_URL = "unity/getVillageAsset";

    private const string PUSH_MESSAGE_URL = "api/getMessage";

    private const string SEQUENCE_PM_REQUEST_URL = "api/getDedSeq";
    private const string SEQUENCE_P_M_REQUEST_URL = "api/getFlashSeq";
    private const string SEQUENCE_MULT_REQUEST_URL = "api/getMultSeq";
    private const string HOMEWORK_URL = "api/loadHW";
    private const string HOMEWORK_MULT_URL = "api/loadMultHW";
    private const string AUTO_HOMEWORK_MAP = "api/getAutoHWMap";
    private const string AUTO_HOMEWORK_SET = "api/getAutoHWSet";
    private const string AUTO_HOMEWORK_STAT = "api/writeAutoHWStat";
    private const string SCHOOL_SETTINGS = "api/getTopicDigits";
    private const string OLYMPIC_AVAILABILITY = "api/accessOlympiad";

    private const string STAT_URL = "api/writeStat";
    private const string STAT_MULT_URL = "api/writeMultStat";
    private const string SAVE_OLYMPIC_RESULT = "api/saveOlympiadInfo";
    private const string GET_OLYMPIC_STAT = "api/getOlympiadInfo";
    private const string GET_STAT_URL = "api/getStatNew";
    private const string GET_MULT_STAT_URL = "api/getMultStat";
    private const string PROFILE_SELECT = "api/profile-select";

    private const string GET_ALL_CARDS = "api/all-cards";
    private const string ACCESS_AR = "api/accessAr";
    private const string GET_ALL_CARDS_STUDENT = "api/all-cards-student";
    private const string GET_CARD_INFO = "api/card-info";
    private const string GET_CURRENT_CARD = "api/current-card";

    #endregion

    /// <summary>
    /// A null token is stored as an empty string, so Token.Equals in IsGuest and Login never meets
    /// a null reference.
    /// </summary>
    public string Token
    {
        get => token;
        set => token = value ?? string.Empty;
    }

    /// <summary>
    /// Only the exact DEFAULT_TOKEN value counts as a guest; any other token, even an empty one,
    /// makes the user a student.
    /// </summary>
    public bool IsGuest => Token.Equals(DEFAULT_TOKEN);
    public bool IsStudent => !IsGuest;

    public string CurrentEmail { get; set; }

    public int CourseId { get; private set; }

    public int UserId { get; private set; }

    public static bool ShowHints { get; private set; }

    public float AutoHWTimer { get; set; }

    /// <summary>
    /// True whenever winStreak is a multiple of winStreakNumber. IncrementWinStreak and
    /// ResetWinStreak move winStreak as answers are written.
    /// </summary>
    public bool IsWinStreakBonus => winStreak % winStreakNumber == 0;
    public static int MaxTopicId => maxTopicId;
    /// <summary>
    /// Always 4; it does not read the maxCapacity field that OnSettingsLoaded fills.
    /// </summary>
    public int MaxCapacity => 4;

    /// <summary>
    /// All four must hold: the server flag, the student role id (5), a non-guest token, and a topic
    /// limit of at least 8.
    /// </summary>
    public bool IsOlympicAvailable =>
        olympicAvailable && RoleId.Equals(Session.DEFAULT_ROLE_ID) && !IsGuest && maxTopicId >= 8;

    /// <summary>
    /// The server flag alone is enough. Otherwise AR opens once a HomeworkController exists with at
    /// least five completed cycles.
    /// </summary>
    public bool IsARAvailable => arAvailable ||
        Singleton<HomeworkController>.CheckInstance() &&
        Singleton<HomeworkController>.I.LastCyclesCount >= 5;
    /// <summary>
    /// Read once, when the type is first used, from a "school" command-line argument; it does not
    /// change while the app runs.
    /// </summary>
    public static bool IS_SCHOOL_APP { get; } = ApplicationEx.HasCmdArg("school");

    public static bool IS_QUAVIVEX_AR => true;
    /// <summary>
    /// Lessons are off in every build except the school app.
    /// </summary>
    public static bool NO_LESSON => !IS_SCHOOL_APP;

    /// <summary>
    /// Read once from a "teacher" command-line argument. The teacher build skips bundle loading and
    /// the main-scene reload on logout, and is the only build that applies FullScreen.
    /// </summary>
    public static bool IS_TEACHER_APP { get; } = ApplicationEx.HasCmdArg("teacher");

    /// <summary>
    /// True while the school room controller's static mode is Lesson.
    /// </summary>
    public static bool IsLessonActive => School.NewRoomController.mode == School.Mode.Lesson;

    /// <summary>
    /// Stored in secure player prefs; Start and SetFullScreen apply it to the screen only in the
    /// teacher app.
    /// </summary>
    public static bool FullScreen
    {
        get => SecurePlayerPrefs.GetBool("fullScreen");
        set => SecurePlayerPrefs.SetBool("fullScreen", value);
    }

    public static bool ShowAnimation
    {
        get => SecurePlayerPrefs.GetBool("showAnimation", true);
        set => SecurePlayerPrefs.SetBool("showAnimation", value);
    }

    public static bool EnableVoices
    {
        get => SecurePlayerPrefs.GetBool("enableVoices", true);
        set => SecurePlayerPrefs.SetBool("enableVoices", value);
    }

    /// <summary>
    /// The role check depends on the API: the new API uses numeric role id 4, the old API uses the
    /// role string "teach".
    /// </summary>
    public bool IsTeacher
    {
        get
        {
            if (IsNewApi)
                return RoleId == 4;
            return Role == "teach";
        }
    }

    /// <summary>
    /// Status 7 on a non-guest user. Guest users built in this class also carry status 7, but the
    /// IsGuest test keeps them from counting as graduates.
    /// </summary>
    public bool IsGraduate => (!IsGuest && status == 7);

    public static bool IsOldApi => !IsNewApi;

    #region Backend variables

    /// <summary>
    /// The token value that marks a guest. IsGuest, Login, RequestProfileSelect and
    /// SetUserCredentials all compare against it.
    /// </summary>
    public static string DEFAULT_TOKEN = "GUEST";
    /// <summary>
    /// Role id of an ordinary student. ProfileSelectCallback maps the old API role string "student"
    /// to it and every other old role string to 0.
    /// </summary>
    public static int DEFAULT_ROLE_ID = 5;
    public static string OLD_DEFAULT_ROLE_ID = "student";
    /// <summary>
    /// Used by SendFeedback when no franchise contact email is known.
    /// </summary>
    private const string DEFAULT_FEEDBACK_EMAIL = "feedback@abacus-academy.example";

    /// <summary>
    /// Starts as the student role; ProfileSelectCallback overwrites it on every credential change.
    /// </summary>
    public int RoleId { get; private set; } = DEFAULT_ROLE_ID;

    public string UserName { get; private set; } = string.Empty;

    #endregion

    #region Frontend variables

    /// <summary>
    /// Created by InitLang. GetCardLanguageString and ChangeLanguage dereference it directly, so
    /// InitLang must run first; GetLanguageString instead returns null while it is missing.
    /// </summary>
    public static Lang langObj;

    public static SystemLanguage DEFAULT_LANGUAGE = SystemLanguage.English;

    public static string AUDIO_PATH = "Audio/";

    public static string NOTES_PATH = "Audio/Notes/";

    public static string VOICEOVER_PATH = "Voiceover/";

    public static string AUDIO_NUMBERS_PATH = "Numbers/";

    /// <summary>
    /// Resource path passed to Lang together with the language name.
    /// </summary>
    public static string LANGUAGE_PATH = "LanguageTexts/SorobanLang";

    private const string framePerSecond = "FramesPerSecond";
    private const string verticalSync = "VSync";

    /// <summary>
    /// Frame-rate choices by index. Index 0 (30) is the default in Start, and -1 is Unity's value
    /// for the platform default rate. GetFrameRateId maps the current rate back to an index.
    /// </summary>
    public static int[] FrameRates = new int[]
    {
        30,
        60,
        -1
    };

    /// <summary>
    /// Current UI language. InitLang and ChangeLanguage set it and it is saved as an int under
    /// "language".
    /// </summary>
    public static SystemLanguage Language { get; set; } = SystemLanguage.English;

    /// <summary>
    /// Decides whether OnGameSceneLoaded shows the payment reminder. ProfileSelectCallback sets it
    /// from the balance (new API) or the notification flag (old API).
    /// </summary>
    private bool payNotification;

    #endregion

    #region Homework

    /// <summary>
    /// Starts as Manual. On the old API ProfileSelectCallback rewrites it from hw_type, and
    /// ResetUser sets it to None.
    /// </summary>
    public HomeworkType HomeworkType = HomeworkType.Manual;

    #endregion

    #region Homework Timer

    /// <summary>
    /// Set by RequestAutoHomework and sent back as set_id by WriteAutoHWStatCrt, so a result goes
    /// to the last set that was requested.
    /// </summary>
    private string currentSetId = string.Empty;


    /// <summary>
    /// Task ids indexed by (int)GameType, with one slot per enum name; Start allocates the array.
    /// LoadManualHomeworkCrt fills it and the stat writers send the slot as task_id. The indexing
    /// assumes the GameType values run from 0 upward without gaps.
    /// </summary>
    private string[] homeworkIds;
    private int currentBriefIndex;
    /// <summary>
    /// Last sequence from the old API. The stat writers read its start_time to decide whether to
    /// attach sequence validation fields; the multiplication request sets it to null.
    /// </summary>
    private SequenceResponse currentSequenceResponse;
    /// <summary>
    /// Stored by RequestSorobanSequence; GCallback hands its rebuilt response to it.
    /// </summary>
    private Action<SequenceResponse> currentCallback;

    /// <summary>
    /// Update counts down only while this is true and AutoHWTimer is not negative. StartTimer sets
    /// it; PauseTimer, ClearHomeworkIds and ClearAutoHomework clear it.
    /// </summary>
    private bool autoHWPlaying;
    /// <summary>
    /// Full duration of the current homework (game_duration). It is the denominator in the segment
    /// calculation.
    /// </summary>
    private float autoHWTimerCap;
    /// <summary>
    /// Last segment count reported through OnHomeworkTimerPartUpdated; it only ever decreases
    /// between resets.
    /// </summary>
    private int autoHWTimerPart;
    /// <summary>
    /// Timer value saved by StartTimer; RevertTimer puts it back.
    /// </summary>
    private float autoHWSavedTime;

    private int winStreak;
    private int maxCapacity = 1;
    /// <summary>
    /// Static topic limit, 2 by default; ResetUser sets it back to 2. IsOlympicAvailable and
    /// CheckOlympicLeader read it.
    /// </summary>
    private static int maxTopicId = 2;
    /// <summary>
    /// -1 until credentials are applied. ProfileSelectCallback copies it from the user, and
    /// SettingsAvailable and IsGraduate test it.
    /// </summary>
    private int status = -1;
    private bool olympicAvailable = true;
    private bool arAvailable = true;
    [NonSerialized] public string myIP = string.Empty;
    private string contactFranchizeEmail = string.Empty;

    private string token = DEFAULT_TOKEN;

    /// <summary>
    /// Null means the bundle addresses are not known yet; LoadBundles then requests them. ResetUser
    /// clears it so the next LoadBundles asks again.
    /// </summary>
    [NonSerialized] public Uri dedAssetUri;
    /// <summary>
    /// Cache version paired with dedAssetUri. It stays 0 when the server gave no answer.
    /// </summary>
    private uint dedAssetUriVersion = 0;

    private Uri staticAssetUri;
    private uint staticAssetUriVersion = 0;

    /// <summary>
    /// Set by LoadGameScene when it falls back to default bundles. FinishedLoadingBundles then
    /// returns early, so a late loader completion does not load the game scene a second time.
    /// </summary>
    private bool disableCallback;
    /// <summary>
    /// Marks that the game scene was requested. FinishedLoadingBundles loads it only when this is
    /// set; otherwise it asks the loader to do so after the bundles arrive.
    /// </summary>
    public bool LoadGamingScene;
    /// <summary>
    /// Set only when the asset loader reports completion (fromLoader true). LoadGameScene uses it
    /// to choose real or default bundles.
    /// </summary>
    public bool bundlesLoaded;

    /// <summary>
    /// The first ResetSession shows the greetings panel and clears this; later resets show the user
    /// type panel.
    /// </summary>
    private bool freshStart = true;
    private string _login;
    /// <summary>
    /// Picks the new or old server path throughout the class. ResetUser sets it to false; nothing
    /// shown here sets it to true.
    /// </summary>
    public static bool IsNewApi;
    public string homeworkOpnum;
    public string Role;
    private bool pauseState;
    private static bool langInit;
    private int? _currentGameObject;
    [NonSerialized] public AuthUser CurrentUser;
    private string tToken;
    private float _timer;
    public bool useDefaultAnimations;

    #endregion

    #region AliasRegion

    /// <summary>
    /// Always returns DEFAULT_TOKEN for a guest, whatever was stored in _login.
    /// </summary>
    public string Login
    {
        get
        {
            if (Token == DEFAULT_TOKEN)
                return DEFAULT_TOKEN;
            return _login;
        }
        set => _login = value;
    }

    /// <summary>
    /// Key built from the login and the name, for example "u1_Name" for a student; for a guest it
    /// is "GUEST_Guest".
    /// </summary>
    public string UserKey => $"{Login}_{(IsGuest ? "Guest" : UserName)}";
    
    public string CurrentPassword { get; set; }

    #endregion

    #region UnityCallbacks

    /// <summary>
    /// Single touch only. DontDestroyOnLoad keeps this object, and every coroutine it hosts, alive
    /// across scene loads.
    /// </summary>
    private void Awake()
    {
        Input.multiTouchEnabled = false;

        DontDestroyOnLoad(this);
    }

    /// <summary>
    /// Flushes logs each time the app loses focus.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        if (!focus)
        {
            LogHelper.UpdateLogs();
        }
    }

    /// <summary>
    /// Order matters. Display settings are restored first. homeworkIds is allocated before any
    /// homework call can index it. InitLang runs before either UI language reset. Init runs last
    /// because it logs out and starts the bundle and login flow, which needs everything above.
    /// </summary>
    public override void Start()
    {
        base.Start();
        // Defaults to 30 FPS and a vSync count of 1 when nothing has been saved.
        Application.targetFrameRate = SecurePlayerPrefs.GetInt(framePerSecond, FrameRates[0]);
        QualitySettings.vSyncCount = SecurePlayerPrefs.GetInt(verticalSync, 1);
        if (IS_TEACHER_APP)
            Screen.fullScreen = FullScreen;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        eventManager.Init(GetComponentInChildren<EventSystem>());

        IsHomeworkSet = false;
        PlayingStopped();

        // One slot per GameType name, matching the (int)GameType indexing used everywhere else.
        homeworkIds = new string[Enum.GetNames(typeof(GameType)).Length];
        ShowHints = SecurePlayerPrefs.GetBool("showHints", true);

        InitLang();
        Transform notificationManager = transform.Find("NotificationManager");
        if (notificationManager != null)
            notificationManager.gameObject.SetActive(true);
        if (Singleton<UIPrimeController>.CheckInstance() == true) {
            Singleton<UIPrimeController>.I.ResetLanguage();
        }
        else
        {
            GameHelper.ResetTextLanguage();
        }
        if(Singleton<UIPublicPanel>.CheckInstance() == true)
            Singleton<UIPublicPanel>.I.ActivateLanguageButton(Language);
        Init();
    }
    
    /// <summary>
    /// A saved "language" pref wins. Without one, a "lang" command-line argument is parsed as a
    /// SystemLanguage name, ignoring case, and falls back to the system language when it does not
    /// parse. If the resulting Lang reports isDefaultLag, Language becomes English. For example, no
    /// pref and "lang german" gives German, unless Lang reports it as a default.
    /// </summary>
    public static void InitLang(string customLangPath = "")
    {
        var defaultLang = Application.systemLanguage;
        if (SecurePlayerPrefs.GetInt("language", -1) == -1)
        {
            var lang = "";
            if (ApplicationEx.TryGetCmdArg("lang", out lang))
            {
                SystemLanguage language;
                if (Enum.TryParse(lang, true, out language))
                {
                    defaultLang = language;
                }
            }
        }

        Language = (SystemLanguage)SecurePlayerPrefs.GetInt("language", (int)defaultLang);
        langObj = new Lang(LANGUAGE_PATH, Language.ToString());
        if (langObj.isDefaultLag)
            Language = DEFAULT_LANGUAGE;
    }

    /// <summary>
    /// Runs the homework countdown, sends each left click to the event manager, and logs whenever
    /// the selected UI object changes.
    /// </summary>
    private void Update()
    {
        if (autoHWPlaying && AutoHWTimer >= 0)
            AutoHWCountDown();
        if (Input.GetMouseButtonDown(0))
        {
            var mousePosition = Input.mousePosition;
            if (SceneCamera.Instance != null)
            {
                // Only objects on the event manager's world layer mask are hit. On a miss the
                // RaycastHit stays default, so hit.transform is null and OnClick receives null.
                Physics.Raycast(SceneCamera.MainCamera.ScreenPointToRay(mousePosition), out RaycastHit hit, Mathf.Infinity,
                    eventManager.WorldLayerMask);
                eventManager.OnClick(mousePosition, hit.transform);
            }
            else
            {
                eventManager.OnClick(mousePosition, null);
            }
        }

        // _currentGameObject is nullable, so the first selection after start always counts as a
        // change; after that, only a different instance id is logged.
        if (EventSystem.current.currentSelectedGameObject != null &&
            EventSystem.current.currentSelectedGameObject.GetInstanceID() != _currentGameObject)
        {
            _currentGameObject = EventSystem.current.currentSelectedGameObject.GetInstanceID();
            Utils.DebugEx.LogWarning("Activate: " + EventSystem.current.currentSelectedGameObject.transform.GetPath().AddColorTag(Color.magenta));
        }
    }

    private void ApplySave()
    {
        Saves.SaveManager.InitSaveFile();
    }

    #endregion

    /// <summary>
    /// Guests get no callback at all; students go through UserApi.
    /// </summary>
    public void LoadMessage(Action<string> callback)
    {
        if (!IsGuest)
            UserApi.GetMessage(callback);
    }

    #region Session requests

    /// <summary>
    /// Old-API push message. An empty response or empty text falls back to the localized
    /// "no_push_message" string, so the callback always gets a string.
    /// </summary>
    [Obsolete]
    private IEnumerator LoadMessageCrt(Action<string> callback)
    {
        string url = ApiHelper.OldServerUrl + PUSH_MESSAGE_URL;
        WWWForm form = new WWWForm();
        form.AddField("token", Token);
        string responseStr = string.Empty;
        yield return StartCoroutine(ApiHelper.SendRequest(url, form, (string s) => { responseStr = s?.Trim()??""; }));
        var message = JsonUtility.FromJson<PushMessage>(responseStr);
        string result = GetLanguageString("no_push_message");
        if (message != null && !string.IsNullOrEmpty(message.text))
            result = message.text;
        callback(result);
    }

    /// <summary>
    /// The password is sent Base64-encoded from UTF-8 (an encoding only), along with app version,
    /// IP and device model. An empty reply gives null; "{}" gives an empty AuthResponse. A reply
    /// mentioning old_app_version becomes a single user whose token is that marker. Only a normal
    /// reply records the login as CurrentEmail and is parsed.
    /// </summary>
    private IEnumerator LoginCrt(string login, string password, Action<AuthResponse> callback)
    {
        var passwordBase64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(password));
        WWWForm form = new WWWForm();
        form.AddField("log", login);
        form.AddField("pwd", passwordBase64);
        form.AddField("app_version", Application.version);
        form.AddField("ip", myIP);
        form.AddField("device", SystemInfo.deviceModel);
        string serverUrl = ApiHelper.OldServerUrl + AUTH_URL;
        string respStr = string.Empty;
        yield return StartCoroutine(ApiHelper.SendRequest(serverUrl, form, (string s) => { respStr = s; }));

        AuthResponse respObj;

        if (string.IsNullOrEmpty(respStr))
            respObj = null;
        else if (respStr.Equals("{}"))
            respObj = new AuthResponse();
        else if (respStr.Contains("old_app_version"))
        {
            respObj = new AuthResponse
            {
                data = new AuthUser[1]
            };
            respObj.data[0] = new AuthUser
            {
                token = "old_app_version"
            };
        }
        else
        {
            CurrentEmail = login;
            respObj = JsonUtility.FromJson<AuthResponse>(respStr);
        }

        callback(respObj);
    }

    /// <summary>
    /// Asks for two bundle addresses in turn with the same form: platform 4 on macOS, 0 elsewhere,
    /// plus the token for students. A missing reply leaves that address null with version 0. The
    /// callback runs even when both requests fail.
    /// </summary>
    private IEnumerator RequestBundlesUrl(Action callback)
    {
        int platform;
        if (ApplicationEx.IsRunningOnMacOS())
            platform = 4; // Mac
        else
            platform = 0; // other Win

        WWWForm form = new WWWForm();
        form.AddField("platform", platform);
        if (!IsGuest)
            form.AddField("token", Token);

        string serverUrl = ApiHelper.serverUrl + DED_ASSET_BUNDLE_URL;
        string bonusServerUrl = ApiHelper.serverUrl + STATIC_ASSET_BUNDLE_URL;

        AssetBundleUrlResponse respObj = null;
        AssetBundleUrlResponse bonusRespObj = null;
        yield return StartCoroutine(ApiHelper.SendRequestType<AssetBundleUrlResponse>(serverUrl, form,
        (AssetBundleUrlResponse s) => { respObj = s; }, string.Empty, HttpMethods.POST, true, Converter.Default,
        RequestTarget.None));
        yield return StartCoroutine(ApiHelper.SendRequestType<AssetBundleUrlResponse>(bonusServerUrl, form,
        (AssetBundleUrlResponse s) => { bonusRespObj = s; }, string.Empty, HttpMethods.POST, true, Converter.Default,
        RequestTarget.None));
        Utils.DebugEx.Log($"Ded url: {respObj?.url}, version: {respObj?.version}");
        Utils.DebugEx.Log($"Static url: {bonusRespObj?.url}, version: {bonusRespObj?.version}");
        Uri dedUri = null;
        uint dedUriVersion = 0;
        if (respObj != null)
        {
            dedUri = new Uri(respObj.url);
            dedUriVersion = respObj.version;
        }

        // Both fields are overwritten on every run, so a failed request clears an address learned
        // earlier.
        dedAssetUri = dedUri;
        dedAssetUriVersion = dedUriVersion;
        Uri bonusUri = null;
        uint bonusUriVersion = 0;
        if (bonusRespObj != null)
        {
            bonusUri = new Uri(bonusRespObj.url);
            bonusUriVersion = bonusRespObj.version;
        }

        staticAssetUri = bonusUri;
        staticAssetUriVersion = bonusUriVersion;

        callback();
        yield return null;
    }

    /// <summary>
    /// Plus and Minus games use the flash-sequence endpoint; every other type uses the general one.
    /// If the reply has no sequence, IsNullSeq shows the offline panel and this coroutine starts
    /// again with the same request and callback. It retries until a sequence arrives.
    /// </summary>
    [Obsolete]
    private IEnumerator GetGameSequenceCrt(SequenceRequest sequenceReq, Action<SequenceResponse> callback)
    {
        string jsonTopic = JsonUtility.ToJson(sequenceReq.topic);
        WWWForm form = new WWWForm();
        form.AddField("topic", jsonTopic);
        form.AddField("digits", sequenceReq.digits);
        form.AddField("count", sequenceReq.count);
        form.AddField("type", (int)sequenceReq.type);
        form.AddField("optype", sequenceReq.optype);
        form.AddField("opnum", sequenceReq.opnum);
        form.AddField("random", sequenceReq.random ? 1 : 0);
        Utils.DebugEx.Log(jsonTopic);
        string serverUrl = ApiHelper.OldServerUrl;
        if (sequenceReq.type == GameType.Plus || sequenceReq.type == GameType.Minus)
            serverUrl += SEQUENCE_P_M_REQUEST_URL;
        else
            serverUrl += SEQUENCE_PM_REQUEST_URL;
        string responseText = string.Empty;
        yield return StartCoroutine(ApiHelper.SendRequest(serverUrl, form, (string s) => { responseText = s; },
            HttpMethods.POST, false, true, Converter.Default, RequestTarget.None));

        // Cleared first so a failed parse cannot leave the previous sequence in place for the stat
        // writers.
        currentSequenceResponse = null;
        // responseText can be null after a failed request; "{}" is parsed as well, and the second
        // test only repeats a case the first one already covers.
        if (!string.IsNullOrEmpty(responseText) || responseText == "{}")
            currentSequenceResponse = JsonUtility.FromJson<SequenceResponse>(responseText);

        if (IsNullSeq(currentSequenceResponse))
        {
            StartCoroutine(GetGameSequenceCrt(sequenceReq, callback));
            yield break;
        }

        // Applies the requested opnum to the sequence before the caller sees it.
        SorobanUtility.ApplyOpnum(currentSequenceResponse, sequenceReq);

        callback(currentSequenceResponse);
        // The sum is computed only in the Windows editor, where it is logged next to the raw
        // reply.
        string sum = ApplicationEx.platform == RuntimePlatform.WindowsEditor
            ? SorobanUtility.ParseSequenceStr(currentSequenceResponse?.sequence)
                .Sum()
                .ToString()
            : "";
        Utils.DebugEx.Log(responseText + " : " + sum);
    }

    /// <summary>
    /// Turns an int sequence into a SequenceResponse with string numbers, replaces
    /// currentSequenceResponse, and passes it to the callback stored by RequestSorobanSequence.
    /// </summary>
    private void GCallback(int[] sequence)
    {
        string[] strSeq = new string[sequence.Length];
        currentSequenceResponse = new SequenceResponse();
        string debug = string.Empty;
        for (int i = 0; i < sequence.Length; i++)
        {
            string strNum = sequence[i].ToString();
            strSeq[i] = strNum;
            debug += strNum + " ";
        }

        Utils.DebugEx.Log(debug);

        currentSequenceResponse.sequence = strSeq;
        currentCallback(currentSequenceResponse);
    }

    ///<summary>
    ///Контроллер для отправки запросов на блоки с ответом
    ///</summary>
    private IEnumerator GetMultiplicationSequenceCrt(int[] factors, int digits,
        Action<SequenceMultiplyResponse> callback)
    {
        Topic data = new Topic
        {
            data = factors
        };
        WWWForm form = new WWWForm();
        string jsonTopic = JsonUtility.ToJson(data);
        form.AddField("factors", jsonTopic);
        form.AddField("digits", digits);
        form.AddField("count", 4);
        string serverUrl = ApiHelper.OldServerUrl + SEQUENCE_MULT_REQUEST_URL;
        string respStr = string.Empty;
        yield return StartCoroutine(ApiHelper.SendRequest(serverUrl, form, (string s) => { respStr = s; },
            HttpMethods.POST, true, true, Converter.Default, RequestTarget.None));
        currentSequenceResponse = null;
        SequenceMultiplyResponse respObj = null;
        if (!string.IsNullOrEmpty(respStr))
            respObj = JsonUtility.FromJson<SequenceMultiplyResponse>(respStr);

        callback(respObj);
        Utils.DebugEx.Log(jsonTopic + ": " + respStr);
    }

    /// <summary>
    /// olympicAvailable becomes true only when the reply's "status" parses as the integer 1; any
    /// other or missing value clears it.
    /// </summary>
    private IEnumerator CheckOlypicAvailability()
    {
        string serverUrl = ApiHelper.OldServerUrl + OLYMPIC_AVAILABILITY;
        WWWForm form = new WWWForm();
        form.AddField("token", Token);
        string respStr = string.Empty;
        yield return StartCoroutine(ApiHelper.SendRequest(serverUrl, form, (string s) => { respStr = s; }));
        olympicAvailable = int.TryParse(JSON.Parse(respStr)["status"], out int param) && param == 1;
    }

    
    /// <summary>
    /// The reply is trimmed and lowercased before parsing. Empty or "{}" gives null, and the
    /// callback may itself be null.
    /// </summary>
    private IEnumerator LoadSchoolSettingsCrt(Action<SchoolSettingsResponse> callback)
    {
        string serverUrl = ApiHelper.OldServerUrl + SCHOOL_SETTINGS;
        WWWForm form = new WWWForm();
        form.AddField("token", Token);
        string respStr = string.Empty;
        yield return StartCoroutine(ApiHelper.SendRequest(serverUrl, form,
            (string s) => { respStr = s?.Trim().ToLower()??""; }));
        SchoolSettingsResponse respObj = null;
        if (!respStr.Equals(string.Empty) && !respStr.Equals("{}"))
        {
            respObj = JsonUtility.FromJson<SchoolSettingsResponse>(respStr);
        }

        callback?.Invoke(respObj);
    }

    /// <summary>
    /// Applies limits when a response exists, or always for graduates and teachers. With topic "12"
    /// and digits "3", maxTopicId and MaxHomeworkId become 12 and maxCapacity becomes 3. Teachers
    /// and graduates are then raised to 54 (old API) or 62 (new API).
    /// </summary>
    private void OnSettingsLoaded([CanBeNull] SchoolSettingsResponse schoolLimit)
    {
        if (schoolLimit != null ||
            Singleton<Session>.I.IsGraduate || Singleton<Session>.I.IsTeacher)
        {
            // int.TryParse writes 0 when the text is null or not a number, so a null response
            // zeroes all three limits before the teacher override.
            int.TryParse(schoolLimit?.topic, out maxTopicId);
            int.TryParse(schoolLimit?.digits, out maxCapacity);
            int.TryParse(schoolLimit?.topic, out MaxHomeworkId);
            Utils.DebugEx.Log($"Topic: {maxTopicId}. Digits: {maxCapacity}");

            if (IsTeacher || IsGraduate)
            {
                MaxHomeworkId = maxTopicId = IsOldApi ? 54 : 62;
            }

            Singleton<GameSelection>.I?.ToggleStandard();
        }
    }

    /// <summary>
    /// Builds the congratulation text for yesterday's olympiad leader at the user's level and shows
    /// it for 4 seconds if the server names this user. Level 0 uses the graduate message with no
    /// level text. Level 5 appends the three-digit capacity text to the level-4 name. Any other id
    /// leaves the level text empty. Teachers never request it, and RequestOlympicStat does nothing
    /// on the old API.
    /// </summary>
    private void CheckOlympicLeader()
    {
        if (!olympicAvailable)
            return;

        int levelId = GameHelper.CalculateOlympicId(maxTopicId);

        string gratzKey = "olympic_champion_notification";
        // The date placeholder is yesterday in local time, formatted as day.month.year.
        string dateKey = DateTime.Now.AddDays(-1).ToString("dd.MM.yyyy");
        string levelKey = String.Empty;
        switch (levelId)
        {
            case 0:
                gratzKey = "graduate_olympic_champion_notification";
                levelKey = String.Empty;
                break;
            case 1:
                levelKey = GetLanguageString("topicLevel1");
                break;
            case 2:
                levelKey = GetLanguageString("topicLevel2");
                break;
            case 3:
                levelKey = GetLanguageString("topicLevel3");
                break;
            case 4:
                levelKey = GetLanguageString("topicLevel4");
                break;
            case 5:
                levelKey = GetLanguageString("topicLevel4") + "(" + GetLanguageString("capacityTextThree") + ")";
                break;
        }

        string gratzText = GetLanguageString(gratzKey);
        gratzText = string.Format(gratzText, levelKey, dateKey);
        if (IsTeacher == false)
            RequestOlympicStat(request =>
            {
                if (request?.leader_last_day?.user.current_user == true)
                    Singleton<PopupController>.I.Show(gratzText, 4.0f, PopupType.Default);
            }, levelId);
    }

    /// <summary>
    /// Multiplication homework uses its own endpoint and sends no game_type. A parsed reply stores
    /// its id in homeworkIds[type], which the stat writers send as task_id, and is tagged with the
    /// requested type.
    /// </summary>
    private IEnumerator LoadManualHomeworkCrt(Action<ManualHomeworkResponse> callback, GameType type)
    {
        string serverUrl = ApiHelper.OldServerUrl;
        WWWForm form = new WWWForm();
        form.AddField("token", Token);
        if (type != GameType.Multiply)
            form.AddField("game_type", (int)type);
        serverUrl += type == GameType.Multiply ? HOMEWORK_MULT_URL : HOMEWORK_URL;
        string respStr = string.Empty;
        yield return StartCoroutine(ApiHelper.SendRequest(serverUrl, form,
            (string s) => { respStr = s?.Trim()??""; }));
        ManualHomeworkResponse respObj = null;
        string checkStr = respStr.Trim();
        if (!checkStr.Equals(string.Empty) && !checkStr.Equals("{}"))
        {
            respObj = JsonUtility.FromJson<ManualHomeworkResponse>(respStr);
            OnManualHomeworkPartReceived?.Invoke();
        }

        if (respObj != null)
        {
            homeworkIds[(int)type] = respObj.id;
            respObj.gameType = type;
        }

        callback(respObj);
    }

    /// <summary>
    /// Sends the current UTC time as milliseconds since the Unix epoch. A normal map sets the timer
    /// cap and remaining time and reports the starting segment count.
    /// </summary>
    private IEnumerator LoadAutoHomeworkMapCrt(Action<AutoHomeworkMap, AutoHWMapAltResponse> callback)
    {
        string serverUrl = ApiHelper.OldServerUrl + AUTO_HOMEWORK_MAP;
        WWWForm form = new WWWForm();
        form.AddField("token", Token);
        var s = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
        form.AddField("current_date", s.ToString());
        string responseStr = string.Empty;
        yield return StartCoroutine(
            ApiHelper.SendRequest(serverUrl, form, (string s1) => { responseStr = s1; }));
        AutoHomeworkMap respObj = null;
        AutoHWMapAltResponse respAlt = null;
        if (responseStr.Length != 0 && !responseStr.Contains("no_settings"))
        {
            respObj = JsonUtility.FromJson<AutoHomeworkMap>(responseStr);
            autoHWTimerCap = respObj.game_duration;
            AutoHWTimer = respObj.time_remainder;
            OnHomeworkMapReceived?.Invoke(Mathf.CeilToInt((AutoHWTimer / autoHWTimerCap) * homeworkTotalParts));
        }
        else
        {
            // A bare "no_settings" string gives two nulls. A larger JSON object that contains the
            // key is parsed as the alternative response, and dropped again if its response field
            // is empty.
            if (responseStr.Contains("no_settings\"") && responseStr != "\"no_settings\"")
            {
                respAlt = JsonUtility.FromJson<AutoHWMapAltResponse>(responseStr);

                if (respAlt != null && string.IsNullOrEmpty(respAlt.response))
                    respAlt = null;
            }
        }

        callback(respObj, respAlt);
    }

    /// <summary>
    /// A missing reply or an empty topic clears auto homework, hides the selection panels, shows
    /// "data_error" for 1.5 s and ends without calling the callback. Otherwise the stats object is
    /// keyed to this set, loaded, then saved before the callback runs. Test mode forces opnum to
    /// "fifty".
    /// </summary>
    private IEnumerator LoadAutoHomeworkCrt(Action<AutoHomeworkResponse> callback, string setId, int briefIndex)
    {
        string serverUrl = ApiHelper.OldServerUrl + AUTO_HOMEWORK_SET;
        WWWForm form = new WWWForm();
        Utils.DebugEx.Log($"set_id: {setId} brief_index: {briefIndex}");
        form.AddField("token", Token);
        form.AddField("set_id", setId);
        form.AddField("brief_index", briefIndex);
        string respStr = string.Empty;
        yield return StartCoroutine(ApiHelper.SendRequest(serverUrl, form, (string s) => { respStr = s??""; }));
        AutoHomeworkResponse respObj = null;
        string checkStr = respStr.Trim().ToLower();
        if (!checkStr.Equals(string.Empty) && !checkStr.Equals("{}"))
        {
            respObj = JsonUtility.FromJson<AutoHomeworkResponse>(respStr);
        }

        if (respObj == null || respObj.topic == null || respObj.topic.Length == 0)
        {
            ClearAutoHomework();
            Singleton<GameSelection>.I.HidePanels();
            Singleton<PopupController>.I.Show(GetLanguageString("data_error"), 1.5f, PopupType.Default);
            yield break;
        }

        if (DevConfig.IsTestMode)
            respObj.opnum = "fifty";

        _newStat.SetData(UserName, respObj.calculate, respObj.game_type, respObj.digits, respObj.speed);
        _newStat.SetSaveKey();
        _newStat._loadData.LoadInfo();
        _newStat._saveData.SaveInfo();
        callback(respObj);
    }

    #region Request methods

    /// <summary>
    /// Speed is sent with two decimals in the invariant culture (1.5 becomes "1.50"). "actions" is
    /// the length of the last fetched sequence, not statReq.actions. Success is any non-empty
    /// reply.
    /// </summary>
    private IEnumerator WriteStatCrt(Action<bool> callback, StatisticsRequest statReq)
    {
        WWWForm form = new WWWForm();
        form.AddField("token", statReq.token);
        form.AddField("theme", JsonUtility.ToJson(statReq.theme));
        form.AddField("speed", statReq.speed.ToString("0.00", CultureInfo.InvariantCulture));
        form.AddField("actions", currentSequenceResponse.sequence.Length);
        form.AddField("calculate", statReq.calculate);
        form.AddField("digits", statReq.digits);
        form.AddField("result", statReq.result);
        form.AddField("in_string", statReq.oneString ? 1 : 0);
        form.AddField("task_id", statReq.task_id);
        form.AddField("type", (int)statReq.gameType);
        form.AddField("optype", statReq.optype);
        form.AddField("opnum", statReq.opnum);
        // Если в currentSequenceResponse содержатся реальные данные, а не начатый перевод
        if (long.TryParse(currentSequenceResponse.start_time, out long longStartTime) && longStartTime > 0)
        {
            form.AddField("sequence", SorobanUtility.GetSequenceString(currentSequenceResponse.sequence));
            form.AddField("start_time", currentSequenceResponse.start_time);
            form.AddField("correct_answer", statReq.correctAnswer);
            form.AddField("input_answer", statReq.inputAnswer);
        }

        string serverUrl = ApiHelper.OldServerUrl + STAT_URL;
        string responseStr = string.Empty;
        yield return StartCoroutine(ApiHelper.SendRequest(serverUrl, form, (string s) => { responseStr = s; }));
        callback(!responseStr.Equals(string.Empty));
    }

    /// <summary>
    /// Multiplication result for the old API; time has two invariant decimals. The callback may be
    /// null and is told true for any non-empty reply.
    /// </summary>
    private IEnumerator WriteMultStatCrt(ICallback callback, MultStatisticsRequest statReq)
    {
        WWWForm form = new WWWForm();
        form.AddField("token", statReq.token);
        form.AddField("time", statReq.time.ToString("0.00", CultureInfo.InvariantCulture));
        form.AddField("factor", statReq.factor);
        form.AddField("digits", statReq.digits);
        form.AddField("task_id", statReq.task_id);
        form.AddField("show_time", statReq.show_time.ToString());
        string serverUrl = ApiHelper.OldServerUrl + STAT_MULT_URL;
        string responseStr = string.Empty;
        yield return StartCoroutine(ApiHelper.SendRequest(serverUrl, form, (string s) => { responseStr = s; }));
        callback?.Notify(!responseStr.Equals(string.Empty));
    }

    /// <summary>
    /// res is 1 when the answers match. brief_timer is the remaining time truncated, so 0.7 s
    /// becomes 0, and end_point is "1" once it reaches 0. time and factor are sent only for
    /// multiplication. Validation fields are added only when a sequence with a positive start_time
    /// is stored.
    /// </summary>
    private IEnumerator WriteAutoHWStatCrt(GameType gameType, ICallback callback, int correctAnswer, int inputAnswer,
        int time, int factor)
    {
        int res;
        int briefTimer;
        string lastQuestion;
        res = correctAnswer == inputAnswer ? 1 : 0;
        briefTimer = (int)AutoHWTimer;
        lastQuestion = briefTimer > 0 ? "0" : "1";
        WWWForm form = new WWWForm();
        form.AddField("token", Token);
        form.AddField("set_id", currentSetId);
        form.AddField("brief_index", currentBriefIndex);
        form.AddField("result", res);
        form.AddField("brief_timer", briefTimer);
        if (gameType == GameType.Multiply)
        {
            form.AddField("time", time);
            form.AddField("factor", factor);
        }

        form.AddField("end_point", lastQuestion);
        string debug = string.Concat("set_id:", currentSetId,
            ", brief_index:", currentBriefIndex, ", result:", res,
            ", brief_timer:", briefTimer, ", time:", time, ", factor:", factor);
        long longStartTime;
        if (currentSequenceResponse != null && long.TryParse(currentSequenceResponse.start_time, out longStartTime) &&
            longStartTime > 0)
        {
            var sequence = SorobanUtility.GetSequenceString(currentSequenceResponse.sequence);
            var startTime = currentSequenceResponse.start_time;
            //Включаем валидацию сетки
            form.AddField("sequence", sequence);
            form.AddField("start_time", startTime);
            form.AddField("correct_answer", correctAnswer);
            form.AddField("input_answer", inputAnswer);
            debug += ", sequence:" + sequence +
                     ", start_time:" + startTime + ", correct_answer:" + correctAnswer +
                     ", input_answer:" + inputAnswer;
        }

        Utils.DebugEx.Log(debug);
        string serverUrl = ApiHelper.OldServerUrl + AUTO_HOMEWORK_STAT;
        string responseStr = string.Empty;
        yield return StartCoroutine(ApiHelper.SendRequest(serverUrl, form, (string s) => { responseStr = s; }));
        // The callback is checked only after the request has already been sent.
        if (callback == null) throw new NullReferenceException("callback is null");

        callback.Notify(!responseStr.Equals(string.Empty));
    }

    /// <summary>
    /// Sends nothing to the server: it waits for the end of the frame and reports success.
    /// isCorrectAnswer only affects the win streak in the caller.
    /// </summary>
    private IEnumerator WriteOlympicSingleResult(ICallback callback, bool isCorrectAnswer)
    {
        yield return new WaitForEndOfFrame();
        callback.Notify(true);
    }

    /// <summary>
    /// Play time goes out with four invariant decimals. The callback runs whatever the server
    /// replies.
    /// </summary>
    private IEnumerator WriteOlympicTotalResult(Action callback, int levelId, int correctAnswers, float playTime)
    {
        WWWForm form = new WWWForm();
        form.AddField("token", Token);
        form.AddField("levelId", levelId);
        form.AddField("correct_answer", correctAnswers);
        form.AddField("play_time", playTime.ToString("0.0000", CultureInfo.InvariantCulture));
        string serverUrl = ApiHelper.OldServerUrl + SAVE_OLYMPIC_RESULT;
        string responseStr;
        yield return StartCoroutine(ApiHelper.SendRequest(serverUrl, form, (string s) => { responseStr = s; }));
        callback?.Invoke();
    }

    /// <summary>
    /// Asks for the last week of stats; multiplication uses its own endpoint without a type. An
    /// empty reply or an empty JSON string ends without calling the callback. Headers are copied up
    /// to the shorter of the two arrays. Data rows are counted by indexing until a node reads
    /// empty, then each row is split into fields and cut to the fields length.
    /// </summary>
    private IEnumerator GetStatCrt(GameType gameType, Action<StatResponse> callback)
    {
        WWWForm form = new WWWForm();
        form.AddField("token", Token);
        form.AddField("interval", StatRange.WEEK.ToString().ToLower());
        if (gameType != GameType.Multiply)
            form.AddField("type", (int)gameType);
        string serverUrl = ApiHelper.OldServerUrl;
        if (gameType == GameType.Multiply)
            serverUrl += GET_MULT_STAT_URL;
        else
            serverUrl += GET_STAT_URL;
        string responseStr = string.Empty;
        yield return StartCoroutine(ApiHelper.SendRequest(serverUrl, form, (string s) => { responseStr = s; }));
        if (responseStr.Equals(string.Empty) || responseStr.Equals("\"\""))
            yield break;
        var json = JSON.Parse(responseStr);
        var respObj = new StatResponse();
        for (int i = 0; i < respObj.headers.Length && i < json["headers"].Count; i++)
            respObj.headers[i] = json["headers"][i];
        int size = 0;
        while (!json["data"][size].Equals(string.Empty) && !json["data"][size].Equals(null))
            size++;
        if (size > 0)
        {
            respObj.data = new StatData[size];
            for (int i = 0; i < size; i++)
            {
                string[] statValues = SorobanUtility.ParseSequenceStr(json["data"][i].ToString());
                respObj.data[i] = new StatData();
                for (int j = 0; j < statValues.Length && j < respObj.data[i].fields.Length; j++)
                    respObj.data[i].fields[j] = statValues[j];
            }
        }

        callback(respObj);
    }

    /// <summary>
    /// Parses yesterday's leader, then counts student rows the same way GetStatCrt counts data
    /// rows, and parses each row as an OlympicRowData.
    /// </summary>
    private IEnumerator GetOlympicStatCrt(Action<OlympicStatisticsRequest> callback, int levelId)
    {
        WWWForm form = new WWWForm();
        form.AddField("token", Token);
        form.AddField("levelId", levelId);
        string serverUrl = ApiHelper.OldServerUrl + GET_OLYMPIC_STAT;
        string responseStr = string.Empty;
        yield return StartCoroutine(ApiHelper.SendRequest(serverUrl, form, (string s) => { responseStr = s; }));
        var json = JSON.Parse(responseStr);
        var respObj = new OlympicStatisticsRequest();
        respObj.leader_last_day = JsonUtility.FromJson<OlympicRowData>(json["leader_last_day"].ToString());
        int size = 0;
        while (!json["students"][size].Equals(string.Empty) && !json["students"][size].Equals(null))
            size++;
        if (size > 0)
        {
            respObj.students = new OlympicRowData[size];
            for (int i = 0; i < size; i++)
                respObj.students[i] = JsonUtility.FromJson<OlympicRowData>(json["students"][i].ToString());
        }

        callback(respObj);
    }

    #endregion

    /// <summary>
    /// GET request with the platform type (1 on iPhone, 0 elsewhere) and token in the query. The
    /// body is parsed whatever the response code; ProcessResponse only logs it with the elapsed
    /// time.
    /// </summary>
    private IEnumerator GetCurrentCard(Action<CardResponse> callback)
    {
        using (UnityWebRequest webReq = UnityWebRequest.Get(ApiHelper.OldServerUrl + GET_CURRENT_CARD + "?type=" +
                                                            (ApplicationEx.platform == RuntimePlatform.IPhonePlayer ? "1" : "0") +
                                                            "&token=" + Token + "&"))
        {
            var startTime = Time.realtimeSinceStartup;
            yield return webReq.SendWebRequest();
            LogHelper.ProcessResponse(webReq, startTime);
            var respObj = JsonUtility.FromJson<CardResponse>(webReq.downloadHandler.text);
            callback(respObj);
        }
    }

    /// <summary>
    /// Token and platform type travel in the query string of a GET. The body is parsed as a JSON
    /// array of cards, and the callback may be null.
    /// </summary>
    private IEnumerator GetAllCards(Action<CardResponse[]> callback)
    {
        WWWForm form = new WWWForm();
        form.AddField("token", Token);

        using (UnityWebRequest webReq = UnityWebRequest.Get(ApiHelper.OldServerUrl + GET_ALL_CARDS + "?type=" +
                                                            GetPlatformIntType() +
                                                            "&token=" + Token))
        {
            var startTime = Time.realtimeSinceStartup;
            yield return webReq.SendWebRequest();
            LogHelper.ProcessResponse(webReq, startTime);

            var respObj = JsonHelper.FromJson<CardResponse>(webReq.downloadHandler.text);
            callback?.Invoke(respObj);
        }
    }

    /// <summary>
    /// Parse failures do not escape: the callback gets a ProfileSelectResponse whose error holds
    /// the exception message. A null callback ends the coroutine quietly.
    /// </summary>
    private IEnumerator ProfileSelect(string token, Action<ProfileSelectResponse> callback)
    {
        WWWForm form = new WWWForm();
        form.AddField("token", token);

        string serverUrl = ApiHelper.OldServerUrl + PROFILE_SELECT;
        var respStr = string.Empty;
        yield return StartCoroutine(ApiHelper.SendRequest(serverUrl, form, s => respStr = s));
        try
        {
            var respObj = JsonUtility.FromJson<ProfileSelectResponse>(respStr);
            if (callback == null) yield break;

            callback(respObj);
        }
        catch (Exception e)
        {
            if (callback == null) yield break;

            callback(new ProfileSelectResponse
            {
                error = e.Message,
            });
        }
    }

    /// <summary>
    /// Platform code sent in card queries: 1 for iPhone, 0 for every other platform.
    /// </summary>
    private static string GetPlatformIntType()
    {
        return ApplicationEx.platform == RuntimePlatform.IPhonePlayer
            ? "1"
            : "0";
    }

    /// <summary>
    /// Same query as GetAllCards against the student endpoint, but the callback is required.
    /// </summary>
    private IEnumerator GetAllCardsStudent(Action<CardResponse[]> callback)
    {
        using (UnityWebRequest webReq = UnityWebRequest.Get(ApiHelper.OldServerUrl + GET_ALL_CARDS_STUDENT + "?type=" +
                                                            GetPlatformIntType() +
                                                            "&token=" + Token))
        {
            var startTime = Time.realtimeSinceStartup;
            yield return webReq.SendWebRequest();
            LogHelper.ProcessResponse(webReq, startTime);
            var respObj = JsonHelper.FromJson<CardResponse>(webReq.downloadHandler.text);
            callback(respObj);
        }
    }

    /// <summary>
    /// Adds the card id to the query; the body is parsed as a single card.
    /// </summary>
    private IEnumerator GetCardInfo(string id, Action<CardResponse> callback)
    {
        using (UnityWebRequest webReq = UnityWebRequest.Get(ApiHelper.OldServerUrl + GET_CARD_INFO + "?type=" +
                                                            GetPlatformIntType() +
                                                            "&token=" + Token + "&id=" + id))
        {
            float startTime = Time.realtimeSinceStartup;
            yield return webReq.SendWebRequest();
            LogHelper.ProcessResponse(webReq, startTime);
            var respObj = JsonUtility.FromJson<CardResponse>(webReq.downloadHandler.text);
            callback(respObj);
        }
    }

    /// <summary>
    /// A reply that does not parse to an object, or has no status, reports false.
    /// </summary>
    private IEnumerator GetAccessAr(Action<bool> callback)
    {
        WWWForm form = new WWWForm();
        form.AddField("token", Token);

        string serverUrl = ApiHelper.OldServerUrl + ACCESS_AR;
        string responseStr = string.Empty;
        yield return StartCoroutine(ApiHelper.SendRequest(serverUrl, form, s => responseStr = s));
        var result = JsonUtility.FromJson<Status>(responseStr);
        callback(result?.status?? false);
    }

    /// <summary>
    /// The icon path is trimmed of slashes and appended to the universal URL. On a network or HTTP
    /// error the error is logged and the callback never runs.
    /// </summary>
    private IEnumerator GetTexture(string iconUrl, Action<Texture2D> callback)
    {
        using (var webReq =
            UnityWebRequestTexture.GetTexture(ApiHelper.universalUrl + iconUrl.Trim('/')))
        {
            yield return webReq.SendWebRequest();
            if (webReq.isNetworkError || webReq.isHttpError)
            {
                Utils.DebugEx.Log(webReq.error);
                yield break;
            }

            var texture = ((DownloadHandlerTexture)webReq.downloadHandler).texture;
            callback(texture);
        }
    }

    /// <summary>
    /// Downloads through a cacheable texture handler with a 64 KB buffer. With size above 0 the
    /// texture is resampled to size by size and the sprite covers that square; otherwise the sprite
    /// covers the whole texture. The pivot is the centre in both cases, and errors end without a
    /// callback.
    /// </summary>
    private static IEnumerator GetSprite(string iconUrl, int size = 0, Action<Sprite> callback = null)
    {
        Utils.DebugEx.Log("GetSprite 1." + iconUrl);
        var webReq =
            UnityWebRequestTexture.GetTexture(ApiHelper.universalUrl + iconUrl.Trim('/'));
        webReq.SetCacheable(new Gallerex.Coffee.AssetSystem.CacheableDownloadHandlerTexture(webReq, new byte[65536]));
        yield return webReq.SendWebRequest();
        if (webReq.isNetworkError || webReq.isHttpError)
        {
            Utils.DebugEx.LogError(webReq.error);
            yield break;
        }

        Texture2D baseTex = ((Gallerex.Coffee.AssetSystem.CacheableDownloadHandlerTexture)webReq.downloadHandler)
            .texture;
        if (size > 0)
        {
            TextureEx.Bilinear(baseTex, size, size);
            callback?.Invoke(
                Sprite.Create(baseTex, new Rect(0, 0, size, size),
                    Vector2.one / 2f));
        }
        else
            callback?.Invoke(
                Sprite.Create(baseTex, new Rect(0, 0, baseTex.width, baseTex.height),
                    Vector2.one / 2f));
    }

    /// <summary>
    /// Same as GetSprite, but the address is used as given; only slashes at either end are trimmed.
    /// </summary>
    private static IEnumerator GetSpriteByUrl(string iconUrl, int size = 0, Action<Sprite> callback = null)
    {
        Utils.DebugEx.Log("GetSprite 1." + iconUrl);
        var webReq =
            UnityWebRequestTexture.GetTexture(iconUrl.Trim('/'));
        webReq.SetCacheable(new Gallerex.Coffee.AssetSystem.CacheableDownloadHandlerTexture(webReq, new byte[65536]));
        yield return webReq.SendWebRequest();
        if (webReq.isNetworkError || webReq.isHttpError)
        {
            Utils.DebugEx.LogError(webReq.error);
            yield break;
        }

        Texture2D baseTex = ((Gallerex.Coffee.AssetSystem.CacheableDownloadHandlerTexture)webReq.downloadHandler)
            .texture;
        if (size > 0)
        {
            TextureEx.Bilinear(baseTex, size, size);
            callback?.Invoke(
                Sprite.Create(baseTex, new Rect(0, 0, size, size),
                    Vector2.one / 2f));
        }
        else
            callback?.Invoke(
                Sprite.Create(baseTex, new Rect(0, 0, baseTex.width, baseTex.height),
                    Vector2.one / 2f));
    }

    /// <summary>
    /// Waits for the Unity cache before requesting. The version is the cache version, so the same
    /// address and version load from disk, and a CRC of 0 skips the checksum check. The callback
    /// gets null on a network or HTTP error.
    /// </summary>
    public static IEnumerator GetAssetBundle(string url, int version, Action<AssetBundle> callback)
    {
        yield return new WaitUntil(() => Caching.ready);
        using (var request = UnityWebRequestAssetBundle.GetAssetBundle(url, (uint)version, 0))
        {
            yield return request.SendWebRequest();
            if (request.isNetworkError || request.isHttpError)
            {
                Utils.DebugEx.Log(request.error);
                callback(null);
                yield break;
            }

            var content = DownloadHandlerAssetBundle.GetContent(request);
            callback(content);
        }
    }

    #endregion

    /// <summary>
    /// Does nothing unless homework is set. Saving the timer here is what RevertTimer later
    /// restores.
    /// </summary>
    public void StartTimer()
    {
        if (!IsHomeworkSet)
            return;
        autoHWPlaying = true;
        autoHWSavedTime = AutoHWTimer;
    }

    public void RevertTimer()
    {
        AutoHWTimer = autoHWSavedTime;
    }

    public void PauseTimer()
    {
        autoHWPlaying = false;
    }

    public bool GetTimer()
    {
        return autoHWPlaying;
    }

    /// <summary>
    /// The loop starts at index 1, so a rate that matches no entry reports index 0. For example, a
    /// targetFrameRate of -1 gives 2.
    /// </summary>
    public int GetFrameRateId()
    {
        var currentId = 0;
        for (var i = 1; i < FrameRates.Length; i++)
        {
            if (Application.targetFrameRate == FrameRates[i])
                currentId = i;
        }

        return currentId;
    }

    /// <summary>
    /// Takes the bonus off the remaining time and clamps at zero. For example, 3 s left with a
    /// bonus of 5 gives 0.
    /// </summary>
    public void UpdateTimerOnCorrectAnswer(float bonusTime)
    {
        Utils.DebugEx.Log("UpdateTimerOnCorrectAnswer");
        AutoHWTimer -= bonusTime;
        if (AutoHWTimer < 0)
            AutoHWTimer = 0;
    }

    /// <summary>
    /// Saved immediately, so Start restores the choice on the next launch.
    /// </summary>
    public void SetHintShow(bool showHints)
    {
        ShowHints = showHints;
        SecurePlayerPrefs.SetBool("showHints", ShowHints);
        SecurePlayerPrefs.Save();
    }

    /// <summary>
    /// Applied and saved at once; Start reads the same key.
    /// </summary>
    public void SetFPS(int fps)
    {
        Application.targetFrameRate = fps;
        SecurePlayerPrefs.SetInt(framePerSecond, fps);
        SecurePlayerPrefs.Save();
    }

    /// <summary>
    /// Stored as a vSync count: 1 for on, 0 for off.
    /// </summary>
    public void SetVSync(bool vsync)
    {
        var syncCount = vsync ? 1 : 0;
        QualitySettings.vSyncCount = syncCount;
        SecurePlayerPrefs.SetInt(verticalSync, syncCount);
        SecurePlayerPrefs.Save();
    }

    /// <summary>
    /// Has an effect only in the teacher app, the same build where Start applies the saved value.
    /// </summary>
    internal void SetFullScreen(bool isOn)
    {
        if (IS_TEACHER_APP)
        {
            Screen.fullScreen = isOn;
            FullScreen = isOn;
            SecurePlayerPrefs.Save();
        }
    }

    /// <summary>
    /// langObj must already exist. The new language is loaded, then saved, then announced through
    /// OnLanguageChange.
    /// </summary>
    public static void ChangeLanguage(SystemLanguage language, string customLangPath = "")
    {
        Language = language;
        langObj.SetLanguage(LANGUAGE_PATH, Language.ToString(), customLangPath);
        SecurePlayerPrefs.SetInt("language", (int)Language);
        SecurePlayerPrefs.Save();
        OnLanguageChange?.Invoke();
    }

    public static void InvokeChangeLanguage()
    {
        OnLanguageChange?.Invoke();
    }

    /// <summary>
    /// Returns null, not defaultValue, while langObj has not been created.
    /// </summary>
    public static string GetLanguageString(string name, string defaultValue = "")
    {
        return langObj?.GetString(name, defaultValue);
    }

    public static string GetCardLanguageString(int card_code, string name)
    {
        return langObj.GetCardString(card_code, name);
    }

    /// <summary>
    /// HandleLoginFlow later reads these back through LoadLoginPassword for automatic login.
    /// </summary>
    public void SaveLoginSettings(string login, string password)
    {
        SecurePlayerPrefs.SetString("login", login, true);
        SecurePlayerPrefs.SetString("password", password, true);
        SecurePlayerPrefs.Save();
    }

    public void SaveUserId(int id)
    {
        SecurePlayerPrefs.SetInt("userId", id);
        SecurePlayerPrefs.Save();
    }

    public void ForgetLoginAndPassword()
    {
        SecurePlayerPrefs.Delete("login");
        SecurePlayerPrefs.Delete("password");
        SecurePlayerPrefs.Delete("userId");
        SecurePlayerPrefs.Save();
    }

    /// <summary>
    /// Returns null unless both login and password are non-empty. The third element is the stored
    /// user id, which may be empty; automatic login needs it to be non-empty.
    /// </summary>
    public string[] LoadLoginPassword()
    {
        string login = SecurePlayerPrefs.GetString("login");
        string password = SecurePlayerPrefs.GetString("password");
        string userId = SecurePlayerPrefs.GetString("userId");
        string[] data = null;
        if (!string.IsNullOrEmpty(login) && !string.IsNullOrEmpty(password))
            data = new[] { login, password, userId };
        return data;
    }

    public void RequestLogin(string login, string password, Action<AuthResponse> callback)
    {
        StartCoroutine(LoginCrt(login, password, callback));
    }

    #region Start game methods

    /// <summary>
    /// Shows the loading panel, then builds the user: a guest with the student role and status 7
    /// when no profile is given, or a copy of the profile's fields. SetUserCredentials takes it
    /// from there.
    /// </summary>
    public void InitLoadingGamingScene(Profile profile = null)
    {
        Singleton<UIPrimeController>.I.GoLoadingPanel(true);
        AuthUser user = null;
        if (profile == null)
        {
            user = new AuthUser
            {
                token = DEFAULT_TOKEN,
                name = "Guest",
                hw_type = string.Empty,
                notification = 0,
                franch_email = string.Empty,
                role_id = Session.DEFAULT_ROLE_ID,
                status = 7
            };
        }
        else
        {
            user = new AuthUser
            {
                name = profile.name,
                role = profile.role,
                role_id = profile.role_id,
                course_id = profile.course_id,
                id = profile.id,
                token = profile.token,
                status = profile.status,
                notification = profile.notification,
                hw_type = profile.hw_type,
                balance = profile.balance,
            };
        }

        SetUserCredentials(user);
    }

    /// <summary>
    /// Switches to the lesson panel and starts loading the game scene. The olympiad flag is set
    /// only for new-API students. Students then either request school settings or get fixed limits;
    /// CheckOlympicLeader runs after that, so it sees the updated topic limit.
    /// </summary>
    private void LoadGame()
    {
        Singleton<UIPrimeController>.I.GoLessonPanel();
        Singleton<UILessonPanel>.I.SetActiveAllElements(false);
        Singleton<UILessonPanel>.I.MoveMenuBtn(false);
        LoadGameScene();
        if (IsNewApi && !IsGuest)
            olympicAvailable = true;
        else
            olympicAvailable = false;


        if (!IsGuest)
        {
            if (SettingsAvailable)
                RequestSchoolSettings(response =>
                {
                    OnSettingsLoaded(response);
                    CheckOlympicLeader();
                });
            else
            {
                // Users who may not change settings get fixed limits through the same
                // OnSettingsLoaded parsing.
                OnSettingsLoaded(new SchoolSettingsResponse()
                {
                    topic = (status == 7 ? 54 : 53).ToString(),
                    digits = 4.ToString(),
                });
                CheckOlympicLeader();
            }
        }

        Singleton<SocialManager>.I.UpdateAvatar();
        Singleton<UIPublicPanel>.I.SetUserName(UserName);
        // The profile panel shows no name for the literal user name "Guest".
        Singleton<UIPrimeController>.I.profilePanel.SetUserName(UserName == "Guest" ? string.Empty : UserName);
    }

    /// <summary>
    /// With bundles loaded, real bundles are used and FinishedLoadingBundles goes on to
    /// ApplyBundles. Without them, the built-in default bundles are used at once, and
    /// disableCallback stops the loader's later completion from loading the scene again.
    /// </summary>
    public void LoadGameScene()
    {
        if (bundlesLoaded)
        {
            disableCallback = false;
            assetLoader.useDefaultBundles = false;
            assetLoader.waitLoading = false;
            LoadGamingScene = true;
            FinishedLoadingBundles();
        }
        else
        {
            disableCallback = true;
            assetLoader.useDefaultBundles = true;
            assetLoader.waitLoading = true;
            ApplyBundles();
        }
    }

    #endregion

    #region Bundle requests

    /// <summary>
    /// Asks the server only when the address is not yet known; otherwise it goes straight to the
    /// cache check and loading.
    /// </summary>
    public void LoadBundles()
    {
        if (dedAssetUri == null)
            StartCoroutine(RequestBundlesUrl(ReceivedDedAssetUrl));
        else
            ReceivedDedAssetUrl();
    }

    /// <summary>
    /// The custom LogOut callback replaces the default one, so ResetSession is called here
    /// explicitly after the main scene loads. Only then is the bundle cache cleared and loading
    /// restarted.
    /// </summary>
    public void ResetAssetCache()
    {
        StopAllCoroutines();
        LogOut(asyncOp =>
        {
            ResetSession();
            assetLoader.ForceClearCache();
            assetLoader.ReloadBundleLoading();
        }, true);
    }

    #endregion

    #region Homework

    /// <summary>
    /// Empties every task id, so later stat writes send empty task_id values, and stops the
    /// homework timer.
    /// </summary>
    public void ClearHomeworkIds()
    {
        for (int i = 0; i < homeworkIds.Length; i++)
        {
            homeworkIds[i] = string.Empty;
        }

        IsHomeworkSet = false;
        PauseTimer();
    }

    /// <summary>
    /// Setting the segment count to the total makes the first countdown step below it fire a
    /// segment event.
    /// </summary>
    public void ClearAutoHomework()
    {
        Utils.DebugEx.Log($"ClearAutoHomework");
        AutoHWTimer = 0;
        autoHWTimerCap = 0;
        autoHWTimerPart = homeworkTotalParts;
        IsHomeworkSet = false;
        PauseTimer();
    }

    /// <summary>
    /// Overwrites one slot; the default empty string clears it.
    /// </summary>
    public void SetHomeworkId(GameType gameType, string idStr = "")
    {
        homeworkIds[(int)gameType] = idStr;
    }

    #endregion

    #region Session method requests

    /// <summary>
    /// A student's franchise contact email is used when one is known; otherwise the default address
    /// is used. The subject is "Soroban: " plus the user name.
    /// </summary>
    public void SendFeedback(string email, string message, Action<string> callback)
    {
        string feedbackEmail = DEFAULT_FEEDBACK_EMAIL;
        if (!IsGuest && !contactFranchizeEmail.Equals(string.Empty))
            feedbackEmail = contactFranchizeEmail;
        Singleton<MailSender>.AutoInstance.Send(
            email, UserName, feedbackEmail, $"Soroban: {UserName}", message, callback);
        Feedback feedback = new Feedback();
        feedback.project = ApplicationEx.platform.ToString();
        feedback.user_name = email;
        feedback.message = SorobanUtility.GetTranslit(message);
    }

    /// <summary>
    /// Guests get null at once, and the old API asks the server. On the new API, teachers and
    /// graduates get a fixed two-digit "M3" status without a request. Students ask for their last
    /// topic and also refresh the last mind success record.
    /// </summary>
    public void RequestSchoolSettings(Action<SchoolSettingsResponse> callback)
    {
        if (IsGuest)
        {
            callback?.Invoke(null);
            return;
        }

        if (!IsNewApi)
        {
            StartCoroutine(LoadSchoolSettingsCrt(callback));
            return;
        }

        if (IsTeacher || IsGraduate)
        {
            OnGetLastTopic(callback, new AccessStatus
            {
                digits = 2,
                game_topic = "M3"
            });
        }
        else
        {
            UserApi.GetLastTopic(accessStatus => { OnGetLastTopic(callback, accessStatus); });
            HomeworkApi.UpdateLastMindSuccess();
        }
    }

    /// <summary>
    /// Вызывается методом RequestSchoolSettings после получения ответа.
    /// </summary>
    private void OnGetLastTopic(Action<SchoolSettingsResponse> callback, AccessStatus accessStatus)
    {
        if (string.IsNullOrEmpty(accessStatus?.game_topic))
        {
            accessStatus ??= new AccessStatus();
            accessStatus.game_topic = "S2";
        }

        if (accessStatus.digits == 0)
            accessStatus.digits = 1;

        SchoolSettingsResponse result = new SchoolSettingsResponse
        {
            digits = accessStatus.digits.ToString(),
            topic = accessStatus.GetOldTopic().ToString()
        };
        OnSettingsLoaded(result);
        callback?.Invoke(result);
    }

    public void RequestManualHomework(Action<ManualHomeworkResponse> callback, GameType type)
    {
        StartCoroutine(LoadManualHomeworkCrt(callback, type));
    }

    public void RequestAutoHomeworkMap(Action<AutoHomeworkMap, AutoHWMapAltResponse> callback)
    {
        StartCoroutine(LoadAutoHomeworkMapCrt(callback));
    }

    /// <summary>
    /// The set and brief index are stored first, so the matching stat write reports the same set
    /// even if another request starts later.
    /// </summary>
    public void RequestAutoHomework(Action<AutoHomeworkResponse> callback, string setId, int briefIndex)
    {
        currentSetId = setId;
        currentBriefIndex = briefIndex;
        StartCoroutine(LoadAutoHomeworkCrt(callback, setId, briefIndex));
    }

    /// <summary>
    /// Runs for students, and also for guests in the Windows editor, where the guest gets a null
    /// response. Teachers and graduates are raised to the fixed limit before the themes update.
    /// ToggleStandard runs at once, before any reply.
    /// </summary>
    public void UpdateMaxTopicIds()
    {
        if (!IsGuest || ApplicationEx.platform == RuntimePlatform.WindowsEditor)
        {
            RequestSchoolSettings(response =>
            {
                if (response != null)
                {
                    int.TryParse(response.topic, out MaxHomeworkId);
                    int.TryParse(response.topic, out maxTopicId);
                }

                if (IsTeacher || IsGraduate)
                {
                    MaxHomeworkId = maxTopicId = IsOldApi ? 54 : 62;
                }

                Singleton<UIThemesManager>.I.UpdateThemes(MaxHomeworkId);
            });
        }

        Singleton<GameSelection>.I.ToggleStandard();
    }

    #endregion

    /// <summary>
    /// Logs the quit before calling Application.Quit.
    /// </summary>
    public void Quit()
    {
        Utils.DebugEx.Log("Application.Quit()");
        Application.Quit();
    }

    public void PlayingStopped()
    {
        IsBusyPlaying = false;
    }

    /// <summary>
    /// The default handler resets the session once the main scene has loaded; a custom handler
    /// replaces it. The teacher app loads no scene, so the handler never runs there. During init
    /// the ESManager logout is skipped.
    /// </summary>
    public void LogOut(Action<AsyncOperation> logoutCallback = null, bool stopAllCoroutines = true, bool init = false)
    {
        void DefaultCallback(AsyncOperation operation)
        {
            ResetSession(operation, stopAllCoroutines);
        }

        Action<AsyncOperation> handler = DefaultCallback;
        if (logoutCallback != null)
            handler = logoutCallback;

        Utils.StatManager.Reset();
        if (Singleton<PopupController>.CheckInstance(true))
            Singleton<PopupController>.I.SkipAll();

        if (!IS_TEACHER_APP)
            GameHelper.SceneLoad("main", handler);
        LoadGamingScene = false;
        HomeworkApi.ClearHomeworks();
        HomeworkApi.NoTutorial = false;
        School.NewRoomController.mode = School.Mode.Default;
        if (!init)
            Singleton<MelraRa.ESManager>.I.LogoutAll();
    }

    /// <summary>
    /// Opens the AR scene when IsARAvailable; otherwise shows "ar_unavailable" for 1.5 s.
    /// </summary>
    public void LoadAR()
    {
        if (IsARAvailable)
        {
            Singleton<UIPrimeController>.I.GoEmpty();
            Singleton<UIPublicPanel>.I.ToggleSocialButton(false);
            GameHelper.SceneLoad("AR", null);
        }
        else
        {
            Singleton<PopupController>.I.Show(Session.GetLanguageString("ar_unavailable"), 1.5f, PopupType.Default);
        }
    }

    /// <summary>
    /// The mode is set before the scene loads, so the room controller sees it when the school scene
    /// starts.
    /// </summary>
    public void LoadSchool(School.Mode mode = School.Mode.Default)
    {
        School.NewRoomController.mode = mode;
        GameHelper.SceneLoad("SorobanSchool", OnSchoolLoaded);
    }

    /// <summary>
    /// Only the school app goes on to the lesson panel and fires the one-shot school callback.
    /// </summary>
    private void OnSchoolLoaded(AsyncOperation param)
    {
        GameHelper.ResetTextLanguage();
        Singleton<UIPrimeController>.I.GoSchool();
        if (IS_SCHOOL_APP)
        {
            Singleton<UIPrimeController>.I.GoLessonPanel();
            OnSchoolSceneLoadedCallback?.Invoke();
            OnSchoolSceneLoadedCallback = null;
        }
    }

    /// <summary>
    /// Refreshes AR access first. Guests, non-student roles and users without settings land on the
    /// standard games and leave before the school callback. Students either hide the panels or open
    /// homework, depending on goStandardGames.
    /// </summary>
    public void OnMainSceneLoaded(bool goStandardGames = false)
    {
        Singleton<UIPrimeController>.I.GoLoadingPanel(false);
        Singleton<SocialManager>.I.UpdateAvatar();
        GameHelper.ResetTextLanguage();
        CheckARAvailability();
        if (!RoleId.Equals(DEFAULT_ROLE_ID) || !SettingsAvailable || IsGuest)
        {
            if (Singleton<GameSelection>.CheckInstance(true) == true)
                Singleton<GameSelection>.I.GoStandardGames();
            return;
        }
        else
        {
            if (Singleton<GameSelection>.CheckInstance(true))
            {
                if (goStandardGames)
                    Singleton<GameSelection>.I.HidePanels();
                else
                    Singleton<GameSelection>.I.GoHomework(true);
            }
        }

        if (IS_SCHOOL_APP)
        {
            OnMainSceneLoadedCallback?.Invoke();
            OnMainSceneLoadedCallback = null;
        }
    }

    /// <summary>
    /// Marks play as busy, stores the callback and builds a topic mask sized for the game type.
    /// When TestVar4 is true no request starts and the callback is never called.
    /// </summary>
    public void RequestSorobanSequence(int[] themeIds, GameType gameType, int length, Capacity capacity,
        string optypeStr, string opnumStr, bool random, Action<SequenceResponse> callback)
    {
        IsBusyPlaying = true;
        currentCallback = callback;
        Utils.DebugEx.Log("themeIds: " + JsonHelper.ToLogFormat(themeIds));
        SequenceRequest sequenceReq = new SequenceRequest
        {
            topic = GetTopic(themeIds, SorobanUtility.TOPIC_SIZE[(int)gameType]),
            digits = (int)capacity,
            count = length,
            type = gameType,
            optype = optypeStr,
            opnum = opnumStr,
            random = random
        };
        if (!TestVar4)
            StartCoroutine(GetGameSequenceCrt(sequenceReq, callback));
    }
    /// <summary>
    /// Static switch whose setter logs and raises OnOnlineChanged only on a real change.
    /// </summary>
    public static bool TestVar3
    {
        get => _testVar3;
        // The setter raises OnOnlineChanged when the value changes.
        set
        {
            var isChange = _testVar3 != value;
            _testVar3 = value;
            if (isChange)
            {
                Utils.DebugEx.Log(nameof(TestVar3) + $"changed: {value}" +
                          "+\r\n            \"" + Environment.StackTrace + "\")");
                OnOnlineChanged?.Invoke(value);
            }
        }
    }
    /// <summary>
    /// Starts true, so a first assignment of true raises nothing.
    /// </summary>
    static bool _testVar3 = true;

    public static bool TestVar4 = false;

    public  void RequestSorobanSequenceInternal(int[] themeIds, int length, Capacity capacity,
        string optypeStr, string opnumStr, bool random, Action<SequenceResponse> callback)
    {
    }

    public void RequestMultiplicationSequence(int[] factors, int digits, Action<SequenceMultiplyResponse> callback)
    {
        IsBusyPlaying = true;
        StartCoroutine(GetMultiplicationSequenceCrt(factors, digits, callback));
    }

    public void IncrementWinStreak()
    {
        winStreak++;
    }

    public void ResetWinStreak()
    {
        winStreak = 0;
    }

    /// <summary>
    /// Updates the win streak from the answer and takes the played sequence from a
    /// UISorobanGamePanel host when there is one. New API and guests write stats locally (students
    /// also commit the sequence) and report success after 1 s. The old API posts to the server
    /// instead.
    /// </summary>
    public void RequestWriteResult(Action<bool> callback, int[] themeIds, GameType gameType, float speed,
        int calculate, int capacity,
        int correctAnswer, int inputAnswer, bool oneString, string optype, string opnum, int actions, object host = null)
    {
        Utils.DebugEx.Log("Созд. стату");
        var right = correctAnswer == inputAnswer;
        if (right)
            IncrementWinStreak();
        else
            ResetWinStreak();

        Topic topic = GetTopic(themeIds, SorobanUtility.TOPIC_SIZE[(int)gameType]);
        int[] seq = null;
        if (host is UISorobanGamePanel panel)
        {
            seq = panel.GetSeq();
        }
        StatisticsRequest statReq = new StatisticsRequest
        {
            token = Token,
            theme = topic,
            gameType = gameType,
            speed = speed,
            calculate = calculate,
            digits = capacity,
            result = right ? 1 : 0,
            oneString = oneString,
            task_id = homeworkIds[(int)gameType],
            optype = optype,
            opnum = opnum,
            correctAnswer = correctAnswer,
            inputAnswer = inputAnswer,
            actions = actions,
            seq = seq
        };
        if (IsNewApi || IsGuest)
        {
            if (!IsGuest) HomeworkApi.CommitSimulatorSeq(statReq);
            StatManager.WriteStat(statReq);
            AR.Utils.MonoBehaviorEx.Invoke(this, () => callback?.Invoke(true), 1f);
        }
        else
            StartCoroutine(WriteStatCrt(callback, statReq));
    }

    /// <summary>
    /// Lesson results are always written locally. An answer counts as wrong if a hint was used,
    /// calculate is 0 for the electronic abacus, and actions is always 2.
    /// </summary>
    public void RequestWriteResult(LessonState lessonState, int correctAnswer, int inputAnswer)
    {
        Utils.DebugEx.Log("Записываем статистику");
        var right = correctAnswer == inputAnswer && !Singleton<LessonsController>.I.wasHint;
        StatisticsRequest statReq = new StatisticsRequest
        {
            token = Token,
            themeStr = lessonState.topic,
            gameType = lessonState.gameType,
            speed = lessonState.checkTime,
            calculate = lessonState.eabacus ? 0 : 1,
            digits = lessonState.GetDigits(),
            result = right ? 1 : 0,
            oneString = lessonState.inline,
            optype = lessonState.opType,
            opnum = lessonState.opNum,
            correctAnswer = correctAnswer,
            inputAnswer = inputAnswer,
            actions = 2
        };
        StatManager.WriteStat(statReq);
    }

    /// <summary>
    /// Always adds to the win streak, whatever the result. The callback is notified after 1 s on
    /// the local path.
    /// </summary>
    public void RequestWriteMultResult(ICallback callback, float time, int factor, int digits, float showTime,
        int abacus = 0)
    {
        IncrementWinStreak();
        var statReq = new MultStatisticsRequest
        {
            token = Token,
            time = time,
            show_time = showTime,
            factor = factor,
            digits = digits,
            task_id = homeworkIds[(int)GameType.Multiply],
            abacus = abacus
        };
        if (IsNewApi || IsGuest)
        {
            if (!IsGuest) HomeworkApi.CommitSimulatorMultSeq(statReq);
            StatManager.WriteStat(statReq);
            AR.Utils.MonoBehaviorEx.Invoke(this, () => callback?.Notify(true), 1f);
        }
        else
            StartCoroutine(WriteMultStatCrt(callback, statReq));
    }

    /// <summary>
    /// Updates the streak and the per-set counters, saves them, then posts the result with the
    /// current set and brief index.
    /// </summary>
    public void RequestWriteAutoHWResult(GameType gameType, ICallback callback, int correctAnswer, int inputAnswer,
        int time = 0, int factor = 0)
    {
        if (correctAnswer == inputAnswer)
        {
            IncrementWinStreak();
            _newStat.IncrementResult(true);
        }
        else
        {
            _newStat.IncrementResult(false);
            ResetWinStreak();
        }

        _newStat._saveData.SaveInfo();
        _newStat.SaveKeys();

        Utils.DebugEx.Log("Решил дз");
        StartCoroutine(WriteAutoHWStatCrt(gameType, callback, correctAnswer, inputAnswer, time, factor));
    }

    /// <summary>
    /// Only the streak is updated here; the coroutine reports success without a request.
    /// </summary>
    public void RequestWriteOlympicSingleResult(ICallback callback, bool isCorrectAnswer)
    {
        if (isCorrectAnswer)
            IncrementWinStreak();
        else
            ResetWinStreak();
        StartCoroutine(WriteOlympicSingleResult(callback, isCorrectAnswer));
    }

    public void RequestWriteOlympicTotalResult(Action callback, int levelId, int correctAnswers, float playTime)
    {
        StartCoroutine(WriteOlympicTotalResult(callback, levelId, correctAnswers, playTime));
    }

    /// <summary>
    /// Guess-number scores come from the local database with argument 7. Old-API students ask the
    /// server, and everyone else gets locally kept stats.
    /// </summary>
    public void RequestStatistics(GameType gameType, Action<StatResponse> callback)
    {
        if (gameType == GameType.GuessNumber)
        {
            var greatScoreChart = Singleton<DBManager>.I.GetGuessNumberScores(7);
            callback?.Invoke(greatScoreChart);
        }
        else
        {
            if (IsOldApi && !IsGuest)
            {
                StartCoroutine(GetStatCrt(gameType, callback));
            }
            else
                callback?.Invoke(Utils.StatManager.GetStat(gameType));
        }
    }

    /// <summary>
    /// On the old API nothing is requested and the callback is never called.
    /// </summary>
    public void RequestOlympicStat(Action<OlympicStatisticsRequest> callback, int levelId)
    {
        if (IsNewApi)
        {
            OlympiadApi.GetStat(levelId, callback);
        }
    }

    public void RequestCurrentCard(Action<CardResponse> callback)
    {
        StartCoroutine(GetCurrentCard(callback));
    }

    public void RequestAllCards(Action<CardResponse[]> callback)
    {
        StartCoroutine(GetAllCards(callback));
    }

    public void RequestAllCardsStudent(Action<CardResponse[]> callback)
    {
        StartCoroutine(GetAllCardsStudent(callback));
    }

    public void RequestCardInfo(string id, Action<CardResponse> callback)
    {
        StartCoroutine(GetCardInfo(id, callback));
    }

    public void RequestAccessAr(Action<bool> callback)
    {
        StartCoroutine(GetAccessAr(callback));
    }

    /// <summary>
    /// A guest token gets a guest response at once, without a request.
    /// </summary>
    public void RequestProfileSelect(string token, Action<ProfileSelectResponse> callback)
    {
        if (token == DEFAULT_TOKEN)
        {
            if (callback == null) return;
            callback(new ProfileSelectResponse
            {
                token = DEFAULT_TOKEN
            });
        }
        else
            StartCoroutine(ProfileSelect(token, callback));
    }

    public void RequestTexture(string iconUrl, Action<Texture2D> callback)
    {
        StartCoroutine(GetTexture(iconUrl, callback));
    }

    public void RequestSprite(string iconUrl, Action<Sprite> callback)
    {
        StartCoroutine(GetSprite(iconUrl, 0, callback));
    }

    /// <summary>
    /// Static, so the coroutine is started through ApiHelper instead of this component.
    /// </summary>
    public static void RequestSprite(string iconUrl, int size, Action<Sprite> callback)
    {
        ApiHelper.StartCoroutine(GetSprite(iconUrl, size, callback));
    }
    public static void RequestSpriteByUrl(string url, int size, Action<Sprite> callback)
    {
        ApiHelper.StartCoroutine(GetSpriteByUrl(url, size, callback));
    }
    /// <summary>
    /// The bundle address is the universal URL plus the card's bundle path without leading slashes,
    /// cached under the card version.
    /// </summary>
    public void RequestAssetBundle(CardResponse card, Action<AssetBundle> callback)
    {
        RequestAssetBundle(ApiHelper.universalUrl + card.Bundle.TrimStart('/'), card.version, callback);
    }

    public void RequestAssetBundle(string url, int version, Action<AssetBundle> callback)
    {
        StartCoroutine(GetAssetBundle(url, version, callback));
    }

    #region AR package

    /// <summary>
    /// Guests are skipped. The old API asks for both the AR flag and the student's cards. On the
    /// new API, teachers get access directly and students ask ArApi; the card list then sets
    /// arAvailable.
    /// </summary>
    private void CheckARAvailability()
    {
        if (!IsGuest)
        {
            if (IsOldApi)
            {
                RequestAccessAr(AccessArCallback);
                RequestAllCardsStudent(AllCardsCallback);
                return;
            }

            if (IsTeacher)
                AccessArCallback(true);
            else
                ArApi.GetAccess(accessStatus =>
                {
                    AccessArCallback(accessStatus?.status == true);
                });
            // AR counts as available if any card is issued or has no issuing teacher; a null list
            // gives false.
            UserApi.GetCards(list => arAvailable = list?.Any(response => response.Issued || string.IsNullOrEmpty(response.issued_teacher)) == true);
        }
    }

    /// <summary>
    /// The AR panel is shown only while the homework panel is hidden.
    /// </summary>
    private void AccessArCallback(bool s)
    {
        ArCityEnable = s;
        if (Singleton<UIPrimeController>.I.arCallPanel != null)
            Singleton<UIPrimeController>.I.ShowARPanel(!Singleton<UIPrimeController>.I.homeworkPanel.gameObject
                .activeSelf && ArCityEnable);
    }

    /// <summary>
    /// Any non-empty card list makes AR available.
    /// </summary>
    private void AllCardsCallback(CardResponse[] cards)
    {
        arAvailable = cards != null && cards.Length != 0;
    }

    #endregion

    #region Soroban animations

    /// <summary>
    /// Reads clips from the built-in set or from the "Ded" bundle, depending on which bundles are
    /// in use, and records whether defaults were used. Duplicate clip names would make
    /// Dictionary.Add throw.
    /// </summary>
    public void LoadSorobanAnimationLengths()
    {
        AnimationLengths ??= new Dictionary<string, float>();
        AnimationLengths.Clear();
        useDefaultAnimations = assetLoader.useDefaultBundles;
        var animClips = assetLoader.useDefaultBundles
            ? assetLoader.animationClips
            : assetLoader.Bundles["Ded"].LoadAllAssets<AnimationClip>();
        for (int i = 0; i < animClips.Length; i++)
        {
            if (animClips[i].name.Equals("Idle"))
                continue;
            AnimationLengths.Add(animClips[i].name, animClips[i].length);
        }

        Utils.DebugEx.Log($"Loaded AnimationLengths: {AnimationLengths.Count}".AddColorTag(Colors.Yellow, false));
    }

    #endregion

    #region PrivateMethods

    /// <summary>
    /// Resets the time scale, user and stats, then sends the UI to greetings on the first reset or
    /// to the user type panel after that, hiding the timer panel.
    /// </summary>
    internal void ResetSession(AsyncOperation param = null, bool stopAllCoroutines = true)
    {
        if (stopAllCoroutines)
            StopAllCoroutines();
        Time.timeScale = 1;
        ResetUser();
        Utils.StatManager.Reset();
        if (Singleton<UIPrimeController>.CheckInstance() == true)
        {
            if (freshStart)
            {
                Singleton<UIPrimeController>.I?.GoGreetings();
            }
            else
            {
                Singleton<UIPrimeController>.I?.GoUserTypePanel();
            }

            Singleton<UIPrimeController>.I?.GoTimerPanel(false);
        }

        freshStart = false;
    }

    public int CurrentUserId { get; set; }

    public bool? IsVersionUpToDate { get; private set; }
    
    public bool? AutoLogin { get; private set; }

    /// <summary>
    /// A guest goes straight to ProfileSelectCallback. Students record id and course first. On the
    /// new API the profile is selected through AuthApi; on the old API the token returned by the
    /// profile request replaces the user's token.
    /// </summary>
    public void SetUserCredentials(AuthUser user, bool reset = false)
    {
        
        if (user.token == DEFAULT_TOKEN)
        {
            ProfileSelectCallback(user, reset);
            return;
        }


        CurrentUserId = user.id;
        CourseId = user.course_id;
        if (IsNewApi)
        {
            AuthApi.ProfileSelection(user.id, ApiHelper.TransactionKey, result => { ProfileSelectCallback(user, reset); });
            return;
        }

        RequestProfileSelect(user.token, result =>
        {
            user.token = result.token;
            ProfileSelectCallback(user, reset);
        });
    }

    /// <summary>
    /// Builds the user like InitLoadingGamingScene but names the guest from the language texts.
    /// After profile selection it passes true as reset, so ProfileSelectCallback does not load a
    /// scene.
    /// </summary>
    public void SetUserCredentials(Profile profile, bool reset = false)
    {
        AuthUser user = null;
        if (profile == null)
        {
            user = new AuthUser
            {
                token = DEFAULT_TOKEN,
                name = Session.langObj.GetString("GuestButtonText"),
                hw_type = string.Empty,
                notification = 0,
                franch_email = string.Empty,
                role_id = Session.DEFAULT_ROLE_ID,
                status = 7
            };
        }
        else
        {
            user = new AuthUser
            {
                name = profile.name,
                role = profile.role,
                role_id = profile.role_id,
                id = profile.id,
                token = profile.token,
                status = profile.status,
                hw_type = profile.hw_type,
            };
        }

        if (user.token == DEFAULT_TOKEN)
        {
            ProfileSelectCallback(user, reset);
            return;
        }

        CurrentUserId = user.id;
        AuthApi.ProfileSelection(user.id, ApiHelper.TransactionKey, result =>
        {
            ProfileSelectCallback(user, true);
        });
    }

    /// <summary>
    /// A new-API student with no ApiHelper token is logged out instead. Otherwise it picks the
    /// token (new-API students use ApiHelper's token, also as transaction key) and copies name, id,
    /// contact email, role, status and homework type. It announces the permissions, and loads the
    /// school or game unless reset is set.
    /// </summary>
    public void ProfileSelectCallback(AuthUser user, bool reset)
    {
        bool usingGuestToken = user.token != null && user.token.Equals(DEFAULT_TOKEN);
        if (string.IsNullOrEmpty(ApiHelper.token) && IsNewApi && !usingGuestToken)
        {
            LogOut(operation => { });
            return;
        }

        if (usingGuestToken)
            Token = user.token;
        else
        {
            if (IsNewApi)
                ApiHelper.TransactionKey = Token = ApiHelper.token;
            else
                Token = user.token;
        }

        CurrentUser = user;
        UserName = user.name;
        UserId = user.id;
        contactFranchizeEmail = user.franch_email;
        if (IsNewApi)
        {
            IndexEx.SaveCurrentTeacher();
            RoleId = user.role_id;
            // The payment reminder applies only from the 6th to the 10th of the month, and only
            // for a negative balance.
            if (DateTime.Today.Day >= 6 && DateTime.Today.Day <= 10)
                payNotification = user.balance < 0;
            else
                payNotification = false;
        }
        else
        {
            RoleId = user.role.Equals(OLD_DEFAULT_ROLE_ID) ? DEFAULT_ROLE_ID : 0;
            Role = user.role;
            payNotification = user.notification == 1;
        }

        status = user.status;
        if (!IsNewApi)
        {
            HomeworkType = HomeworkType.None;
            // Trimmed and lowercased, so " Manual " also counts; any other value leaves None.
            string hw_type = user.hw_type.Trim().ToLower();
            if (hw_type.Equals("manual"))
                HomeworkType = HomeworkType.Manual;

            if (hw_type.Equals("auto"))
                HomeworkType = HomeworkType.Auto;
        }

        OnPermissionsChange?.Invoke(!IsGuest);
        if (IS_SCHOOL_APP || IS_TEACHER_APP)
        {
            OnLogin?.Invoke();
            //Занулим события
            OnPermissionsChange = null;
            OnLogin = null;
        }

        if (!reset)
        {
            // The school scene loads only in the school app and only when the dev config enables
            // it; otherwise the game loads.
            var scene = DevConfig.CheckSceneEnabled("SorobanSchool");
            if (IS_SCHOOL_APP && scene)
            {
                LoadSchool();
                return;
            }

            LoadGame();
            return;
        }
    }

    /// <summary>
    /// Clears login data, homework and limits back to 2 topics and 1 digit, then applies a guest
    /// user with reset true, so no scene is loaded.
    /// </summary>
    private void ResetUser()
    {
        IsNewApi = false;
        HomeworkType = HomeworkType.None;
        CurrentEmail = "";
        CurrentPassword = "";
        ClearHomeworkIds();
        ClearAutoHomework();

        dedAssetUri = null;

        maxTopicId = 2;
        MaxHomeworkId = 2;
        maxCapacity = 1;
        SetUserCredentials(new AuthUser
        {
            token = DEFAULT_TOKEN,
            name = string.Empty,
            hw_type = string.Empty,
            notification = 0,
            franch_email = string.Empty,
            role_id = Session.DEFAULT_ROLE_ID,
            role = OLD_DEFAULT_ROLE_ID,
            status = -1
        }, true);
    }

    /// <summary>
    /// When either bundle is missing from the cache, auto-login starts now instead of waiting for
    /// the download. Both addresses and versions go to the loader, which calls
    /// FinishedLoadingBundles when done.
    /// </summary>
    private void ReceivedDedAssetUrl()
    {
        if (LoadGamingScene)
            Singleton<UIPrimeController>.I.GoLoadingPanel(true);
        bool cacheExists = Caching.IsVersionCached(dedAssetUri?.AbsoluteUri, (int)dedAssetUriVersion)
                           && Caching.IsVersionCached(staticAssetUri?.AbsoluteUri, (int)staticAssetUriVersion);
        Utils.DebugEx.Log("Bundles cached: " + cacheExists.ToString());
        if (!cacheExists)
        {
            TryStartAutoLogin();
        }

        assetLoader.InitLoad(FinishedLoadingBundles, new[] { dedAssetUri, staticAssetUri },
            new[] { dedAssetUriVersion, staticAssetUriVersion });
    }

    /// <summary>
    /// Every call tries auto-login, but only the first succeeds. The scene is loaded only if it was
    /// requested and disableCallback is off. If it was not requested yet, the loader is told to
    /// load the game once the bundles arrive.
    /// </summary>
    private void FinishedLoadingBundles(bool fromLoader = false)
    {
        if (fromLoader)
            bundlesLoaded = true;

        TryStartAutoLogin();
        
        Utils.DebugEx.Log("FinishedLoadingBundle");
        if (disableCallback)
            return;
        if (!LoadGamingScene)
        {
            assetLoader.loadGameAfterBundle = true;
            return;
        }

        // For handle too long/net errors
        if ((assetLoader.Bundles != null && assetLoader.Bundles.Count > 0) || assetLoader.useDefaultBundles)
            ApplyBundles();
    }

    /// <summary>
    /// Hides loading, reads the animation lengths from the active bundles, then loads the "Soroban"
    /// scene.
    /// </summary>
    private void ApplyBundles()
    {
        Singleton<UIPrimeController>.I.GoLoadingPanel(false);
        LoadSorobanAnimationLengths();
        GameHelper.SceneLoad("Soroban", OnGameSceneLoaded);
    }

    /// <summary>
    /// Students who are not graduates get the payment popup for 1800 s when flagged, before the
    /// walk timer starts and the main-scene logic runs.
    /// </summary>
    private void OnGameSceneLoaded(AsyncOperation param = null)
    {
        if (payNotification && !IsGraduate && !IsTeacher)
            Singleton<PopupController>.I.Show(Session.GetLanguageString("pay_notification_text"), 1800.0f, PopupType.Classic);
        if (IS_SCHOOL_APP)
            Singleton<UILessonPanel>.I.GameSceneLoaded();
        WalkTimerController.Init();
        OnMainSceneLoaded();
    }

    /// <summary>
    /// Uses the topic size registered for the game type.
    /// </summary>
    public static Topic GetTopic(GameType gameType, int[] themeIds)
    {
        return GetTopic(themeIds, SorobanUtility.TOPIC_SIZE[(int)gameType]);
    }

    /// <summary>
    /// Builds a 0/1 mask of the given size. For example, ids {0, 3} with size 5 give [1, 0, 0, 1,
    /// 0]; ids outside the range are ignored.
    /// </summary>
    public static Topic GetTopic(int[] themeIds, int size)
    {
        var topic = new Topic
        {
            data = new int[size]
        };
        for (int i = 0; i < topic.data.Length; i++)
        {
            for (int j = 0; j < themeIds.Length; j++)
            {
                if (i == themeIds[j])
                {
                    topic.data[i] = 1;
                    break;
                }
            }
        }

        return topic;
    }

    /// <summary>
    /// Outside the teacher app, logout reloads the main scene, then hides the UI and checks the
    /// version before the login flow. Bundle loading starts in parallel and feeds the same login
    /// flow.
    /// </summary>
    private void Init()
    {
        if (!IS_TEACHER_APP)
        {
            LogOut(operation =>
            {
                Singleton<UIPrimeController>.I.UpdateActiveAll(false);
                UtilsApi.VersionCheck(result =>
                {
                    IsVersionUpToDate = result;
                    HandleLoginFlow();
                });
            }, false, init: true);
        }
        else
        {
            LogOut(null, false, init: true);
        }

        if (!IS_TEACHER_APP)
            LoadBundles();
        Singleton<AudioController>.I?.SetListener(true);
    }

    /// <summary>
    /// Only the first call, while AutoLogin is still unset, enables auto-login and tries the flow.
    /// </summary>
    private void TryStartAutoLogin()
    {
        if (!AutoLogin.HasValue)
        {
            AutoLogin = true;
            HandleLoginFlow();
        }
    }
    
    /// <summary>
    /// Waits until the version is known and AutoLogin is true. An up-to-date app with a saved user
    /// id presses the start buttons for the user. Without one it shows greetings. An outdated app
    /// shows greetings and an update warning that quits. AutoLogin then becomes false, so it runs
    /// only once.
    /// </summary>
    private void HandleLoginFlow()
    {
        if (IsVersionUpToDate == null || (AutoLogin == null || AutoLogin == false))
            return;
        if (IsVersionUpToDate == true)
        {
            var data = LoadLoginPassword();
            if (data != null && data.Length > 2 && !string.IsNullOrEmpty(data[2]))
            {
                Singleton<UIPrimeController>.I.greetingsPanel.OnStartBtn();
                Singleton<UIPrimeController>.I.GoAuthorizationPanel(false);
                Singleton<UIPrimeController>.I.GoLoadingPanel(true);
                Singleton<UIPrimeController>.I.authorizationPanel.OnStartButton();
            }
            else
            {
                Singleton<UIPrimeController>.I.UpdateActiveAll(false);
                Singleton<UIPrimeController>.I.GoGreetings();
            }
        }
        else
        {
            Singleton<UIPrimeController>.I.GoGreetings();
            ApplicationEx.ShowUpdateWarning(() => Quit());
        }

        AutoLogin = false;
    }

    /// <summary>
    /// Example: a 120 s cap, 8 parts and 100 s left give ceil(6.67) = 7 segments. An event fires
    /// only when the count goes below the last one reported.
    /// </summary>
    private void AutoHWCountDown()
    {
        AutoHWTimer -= Time.deltaTime;
        int timerPart = Mathf.CeilToInt((AutoHWTimer / autoHWTimerCap) * homeworkTotalParts);
        if (timerPart < autoHWTimerPart)
        {
            autoHWTimerPart = timerPart;
            OnHomeworkTimerPartUpdated?.Invoke(autoHWTimerPart);
        }
    }
    /// <summary>
    /// An empty or missing sequence opens the offline panel with an exit button and logs an
    /// exception; a valid one closes the panel.
    /// </summary>
    private bool IsNullSeq(SequenceResponse sequence)
    {
        if (sequence == null || sequence.sequence == null || sequence.sequence.Length == 0)
        { // Seq error
            Singleton<UIPrimeController>.I?.GoOfflinePanel(true);
            Singleton<UIPrimeController>.I.offlinePanel.ChangePingText("error_request");
            Singleton<UIPrimeController>.I.offlinePanel.ShowExitButton();
            Utils.DebugEx.LogException(new Exception("CurrentSequenceResponse or sequence == null"));
            return true;
        }

        Singleton<UIPrimeController>.I?.GoOfflinePanel(false);
        return false;
    }

    #endregion

    /// <summary>
    /// Opens the site chosen by GetUrlByLanguage for the current language.
    /// </summary>
    public void LaunchArUrl() => Application.OpenURL(GetUrlByLanguage(Language));

    /// <summary>
    /// Returns a fixed site address for each of five languages, and a default address for every
    /// other language.
    /// </summary>
    public string GetUrlByLanguage(SystemLanguage sl)
    {
        switch (sl)
        {
            case SystemLanguage.Belarusian:
                return "https://by.abacus-academy.example/";
            case SystemLanguage.Estonian:
                return "http://ee.abacus-academy.example/";
            case SystemLanguage.Italian:
                return "http://it.abacus-academy.example/";
            case SystemLanguage.Romanian:
                return "https://md.abacus-academy.example/";
            case SystemLanguage.Polish:
                return "https://pl.abacus-academy.example/";
            default:
                return "https://ua.abacus-academy.example/";
        }
    }

    /// <summary>
    /// On resume with homework running, the active homework game is closed. For school homework the
    /// room is exited; otherwise the open multiplication or soroban panel is shut, audio is stopped
    /// and the homework panel reloaded.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus)
        {
            if (IsHomeworkSet || School.NewRoomController.mode == School.Mode.Homework)
            {
                var closedGamePanel = false;
                if (School.NewRoomController.mode == School.Mode.Homework)
                {
                    Singleton<School.NewRoomController>.I.OnExit(false);
                }
                else if (Singleton<HomeworkController>.I.gameSettings.GameType == GameType.Multiply)
                {
                    if (Singleton<UIPrimeController>.I.sorobanMultiplyPanel.gameObject.activeSelf)
                    {
                        closedGamePanel = true;
                        Singleton<UIPrimeController>.I.sorobanMultiplyPanel.OnQuit();
                    }
                }
                else
                {
                    if (Singleton<UIPrimeController>.I.sorobanGamePanel.gameObject.activeSelf)
                    {
                        closedGamePanel = true;
                        Singleton<UIPrimeController>.I.sorobanGamePanel.OnClose();
                    }
                }

                if (closedGamePanel)
                {
                    Singleton<AudioController>.I.ASource.Stop();

                    Singleton<UIPrimeController>.I.sorobanPanel.OnHomeworkLoad();
                }
            }
        }
    }
}
