/*
 * Drives a shared panel that holds the user name, settings, message, social and gift controls.
 * Start hides all of these controls, and UI callbacks open them later. Each time the settings
 * panel opens, its controls read their state from Session and AudioController, and the On handlers
 * write each change straight back. Focus changes close settings unless the newly focused
 * components belong to the ignore list built in Start, and each scene load decides whether the
 * settings button shows. Logout, language change and gift claiming each run a short chain: leave
 * the open puzzle or room, reapply localized texts, or turn a claim result into a popup.
 */
using NaughtyAttributes;
using Saves;
using School;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using WebSocketSharp;
using Api;

using System;
using System.Collections.Generic;
using System.Linq;

public class UIPublicPanel : Singleton<UIPublicPanel>
{
    [SerializeField] private TMP_Text userNameText;
    [SerializeField] private Button logOutButton;
    [SerializeField] private Button giftButton;
    [SerializeField] private UIHint giftButtonHint;

    [SerializeField] private RectTransform settingsPanel;
    [SerializeField] private Slider soundSlider;
    /// <summary>
    /// These marks light up together when CheckNewMessageState finds unread text, and opening the
    /// message panel turns all of them off.
    /// </summary>
    [SerializeField] private GameObject[] newMessageMarks;
    [SerializeField] private Button socialButton;
    [SerializeField] private Button socialButton1;
    [SerializeField] private Button settingsButton;

    [SerializeField] private ToggleGroup audioTypeToggle = default;
    [SerializeField] private Toggle animationToggle = default;
    [SerializeField] private Toggle voicesToggle = default;
    [SerializeField] private Toggle hintToggle = default;
    [SerializeField] private TextMeshProUGUI frameRateText = default;
    [SerializeField] private Toggle fullScreenToggle = default;
    [SerializeField] private Toggle vsyncToggle = default;
    [SerializeField] private RectTransform socialPanel = default;
    [SerializeField] private TextMeshProUGUI messageText = default;
    /// <summary>
    /// Start hides the parent object of each icon, so an icon only appears once something else
    /// reactivates its parent.
    /// </summary>
    [SerializeField] private RawImage[] facebookProfileIcons;
    [SerializeField] private TMP_Dropdown languageDropdown;
    
    /// <summary>
    /// These transforms, together with every descendant of the settings panel, keep the settings
    /// panel open when they take focus.
    /// </summary>
    [SerializeField] private Transform[] ignoreObjects = default;

    [SerializeField] private TMP_Text versionText;

    public RawImage[] FacebookProfileIcons { get => facebookProfileIcons; }

    /// <summary>
    /// Maps the two-letter codes shown as dropdown option text to Unity languages. Option text must
    /// match a key exactly; otherwise OnLanguageChange falls back to English and
    /// ActivateLanguageButton finds nothing to select.
    /// </summary>
    Dictionary<string, SystemLanguage> languageDict = new Dictionary<string, SystemLanguage>()
    {
        {"EE", SystemLanguage.Estonian },
        {"IT", SystemLanguage.Italian},
        {"RO", SystemLanguage.Romanian},
        {"PL", SystemLanguage.Polish},
        {"UA", SystemLanguage.Ukrainian},
        {"BY", SystemLanguage.Belarusian},
        {"EN", SystemLanguage.English},
        {"GE", SystemLanguage.Georgian},
        {"CS", SystemLanguage.Czech},
        {"RU", SystemLanguage.Russian},
    };

    /// <summary>
    /// Index into Session.FrameRates. UpdateFPSText reloads it from Session, so OnFPS steps from
    /// the value Session last reported.
    /// </summary>
    int framesId;
    /// <summary>
    /// Built in Start and read by OnFocusChanged to decide whether a focus change counts as staying
    /// inside the settings area.
    /// </summary>
    List<Transform> allObjectsToIgnore;

    /// <summary>
    /// False in the school app. There the social buttons are left alone and scene loads never
    /// switch the settings button on.
    /// </summary>
    readonly bool activateButtons = !Session.IS_SCHOOL_APP;

    Color accentColor = Color.cyan;
    bool isNewMessage;
    /// <summary>
    /// Makes sure the gift hint is forced open only the first time settings are opened during this
    /// component's lifetime.
    /// </summary>
    bool _giftHintShown;
    /// <summary>
    /// Calls InitSaveFile on every access before returning the current save, so each read or write
    /// below goes to whatever save is current at that moment.
    /// </summary>
    Saves.SaveFile saveFile
    {
        get
        {
            Saves.SaveManager.InitSaveFile();
            return Saves.SaveManager.currentSave;
        }
    }

    public override void Start()
    {
        foreach (RawImage raw in facebookProfileIcons)
            raw.transform.parent.gameObject.SetActive(false);

        ToggleSettings(false);
        ToggleMessage(false);

        ChangeSocialButtonVisibility(false);

        // Keeps the social buttons in step with later permission updates, after they start hidden
        // on the line above.
        Session.OnPermissionsChange += ChangeSocialButtonVisibility;

        if (settingsButton != null)
            settingsButton.gameObject.SetActive(false);

        if (logOutButton != null)
            logOutButton.gameObject.SetActive(false);

        // Adding Two Tables Together
        allObjectsToIgnore = new List<Transform>();
        // GetComponentsInChildren with true includes inactive children and the settings panel's
        // own transform. A click anywhere inside the panel, even on a control hidden right now,
        // therefore counts as staying inside. The Contains check skips entries already taken from
        // ignoreObjects.
        allObjectsToIgnore.AddRange(ignoreObjects);

        if (settingsPanel != null)
        {
            // Get All Settings panel Objects
            var settingsPanelObjects = settingsPanel?.GetComponentsInChildren<Transform>(true);
            if (settingsPanelObjects != null)
                foreach (var obj in settingsPanelObjects)
                    if (!allObjectsToIgnore.Contains(obj))
                        allObjectsToIgnore.Add(obj);
        }
    }

    /// <summary>
    /// Looks up the code for a language in reverse, then selects the dropdown option with that
    /// text. Example: Polish gives "PL", and with options EN, PL the dropdown moves to index 1. A
    /// language missing from languageDict yields a null key, which matches no option, so the
    /// dropdown stays unchanged.
    /// </summary>
    public void ActivateLanguageButton(SystemLanguage sl)
    {
        string shortLang = languageDict.FirstOrDefault(x => x.Value == sl).Key;
        for (int i = 0; i < languageDropdown.options.Count; i++)
        {
            if (languageDropdown.options[i].text.Equals(shortLang))
            { 
                languageDropdown.value = i;
                return;
            }
        }
    }
    /// <summary>
    /// These subscriptions follow the enabled state, unlike the permission subscription made in
    /// Start.
    /// </summary>
    private void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
        EventManager.OnFocusChange += OnFocusChanged;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        EventManager.OnFocusChange -= OnFocusChanged;
    }

    /// <summary>
    /// Shows or hides the settings panel. Only opening copies the current state into the controls,
    /// so closing changes no setting.
    /// </summary>
    public void ToggleSettings(bool isOn)
    {
        if (settingsPanel != null)
            settingsPanel.gameObject.SetActive(isOn);

        if (isOn)
        {
            hintToggle.isOn = Session.ShowHints;
            animationToggle.isOn = Session.ShowAnimation;
            voicesToggle.isOn = Session.EnableVoices;

            soundSlider.value = AudioController.I.ASource.volume;

            // Audio type toggles are recognised by object name. A child whose name contains "tone"
            // (any case) is switched on when AType is true, and one containing "text" is switched
            // on when AType is false; all others are left untouched.
            Toggle[] toggles = audioTypeToggle.GetComponentsInChildren<Toggle>();
            foreach (Toggle tgl in toggles)
            {
                if (tgl.gameObject.name.IndexOf("tone", StringComparison.OrdinalIgnoreCase) >= 0 && AudioController.I.AType)
                {
                    tgl.isOn = true;
                }
                else
                if (tgl.gameObject.name.IndexOf("text", StringComparison.OrdinalIgnoreCase) >= 0 && !AudioController.I.AType)
                {
                    tgl.isOn = true;
                }
            }

            // Refreshes the FPS label, vsync toggle and full screen toggle from the live engine
            // values rather than from stored fields.
            UpdateFPSText();
            UpdateVSync();
            UpdateFullScreen();

            if (!_giftHintShown && giftButtonHint != null)
            {
                _giftHintShown = true;
                giftButtonHint.ForceShow();
            }
        }
    }

    /// <summary>
    /// A null or empty name leaves the label as it is. The literal "Guest" shows the localized
    /// guest label and hides logout, while any other name is shown as given with logout available.
    /// </summary>
    public void SetUserName(string name)
    {
        if (name.IsNullOrEmpty()) return;

        if (!name.Equals("Guest"))
        {
            userNameText.text = name;
            if (logOutButton != null)
                logOutButton.gameObject.SetActive(true);
        }
        else
        {
            userNameText.text = Session.GetLanguageString("GuestButtonText");
            if (logOutButton != null)
                logOutButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// If a puzzle or room is open, this calls that controller's exit first and defers the rest
    /// until a scene loads. Otherwise logout completes at once.
    /// </summary>
    public void LogOut()
    {
        if (PuzzleManager.I != null)
        {
            PuzzleManager.I.OnExit();
            SceneManager.sceneLoaded += OnLogOutSorobanSceneLoaded;
        }
        else if (NewRoomController.I != null)
        {
            NewRoomController.I.OnExit(false);
            SceneManager.sceneLoaded += OnLogOutSorobanSceneLoaded;
        }
        else
        {
            LogOutCompletely();
        }
    }

    /// <summary>
    /// Removes itself on the first scene load of any name, so logout only finishes when that next
    /// scene is Soroban.
    /// </summary>
    private void OnLogOutSorobanSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        SceneManager.sceneLoaded -= OnLogOutSorobanSceneLoaded;
        if (scene.name == "Soroban")
            LogOutCompletely();
    }

    /// <summary>
    /// Clears the stored credentials, ends the session, then closes settings.
    /// </summary>
    private void LogOutCompletely()
    {
        Session.I.ForgetLoginAndPassword();
        Session.I.LogOut();
        ToggleSettings(false);
    }

    public void SetVersionText(string version)
    {
        versionText.text = version;
    }

    /// <summary>
    /// Example: with a saved last text of "Hi", the incoming text "Hello" gives true and lights the
    /// marks. Once the panel loads "Hello" and MessageCallback saves it,
    /// CheckNewMessageState("Hello") gives false. Empty text never counts as new.
    /// </summary>
    public void CheckNewMessageState(string messageStr)
    {
        isNewMessage = !messageStr.IsNullOrEmpty() && messageStr != saveFile.last_message_text;

        foreach (var item in newMessageMarks)
        {
            item.SetActive(isNewMessage);
        }
    }

    /// <summary>
    /// Opening clears the marks and requests the message. The text itself is shown later, in
    /// MessageCallback.
    /// </summary>
    public void ToggleMessage(bool isOn)
    {
        if (socialPanel != null)
            socialPanel.gameObject.SetActive(isOn);

        if (isOn)
        {
            foreach (var item in newMessageMarks)
            {
                item.SetActive(false);
            }

            Session.I.LoadMessage(MessageCallback);
        }
    }

    /// <summary>
    /// Settings close first, and the reset runs only if the user confirms. No callback is passed
    /// for the other choice.
    /// </summary>
    public void OnResetAssetCache()
    {
        ToggleSettings(false);
        UIPrimeController.GoConfirmPanel(() =>
        {
            Session.I.ResetAssetCache();
        }, null);
    }

    /// <summary>
    /// Each slider change applies the volume and saves the audio settings immediately.
    /// </summary>
    public void OnSoundSliderChange(float val)
    {
        AudioController.I.ASource.volume = val;
        AudioController.I.SaveAudioSettings();
    }

    /// <summary>
    /// The bool argument is ignored. AType is recomputed from the group's active toggles and stays
    /// false unless an active toggle's name contains "tone".
    /// </summary>
    public void OnAudioTypeChange(bool val)
    {
        var activeTgl = audioTypeToggle.ActiveToggles();

        AudioController.I.AType = false;
        foreach (Toggle tgl in activeTgl)
        {
            if (tgl.gameObject.name.IndexOf("tone", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                AudioController.I.AType = true;
            }
        }
    }

    /// <summary>
    /// Turning hints on also force-shows every active UIHint in the scene. Turning them off only
    /// updates the session setting.
    /// </summary>
    public void OnHintToggle(bool isOn)
    {
        Session.I.SetHintShow(isOn);
        if (isOn)
        {
            foreach (var item in FindObjectsOfType<UIHint>()) item.ForceShow();
        }
    }

    /// <summary>
    /// val is a step, and the result is clamped to the ends of Session.FrameRates. Example: with
    /// four rates and framesId 3, a step of +1 gives 4, which is clamped back to 3, so the last
    /// rate is applied again. A step of -1 from 0 stays at 0.
    /// </summary>
    public void OnFPS(int val)
    {
        framesId += val;
        if (framesId >= Session.FrameRates.Length)
            framesId = Session.FrameRates.Length - 1;
        else if (framesId < 0)
            framesId = 0;

        Session.I.SetFPS(Session.FrameRates[framesId]);
        UpdateFPSText();
    }

    /// <summary>
    /// Passes the toggle's current state to Session.
    /// </summary>
    public void OnVSync()
    {
        Session.I.SetVSync(vsyncToggle.isOn);
    }

    public void OnFullScreen()
    {
        if (fullScreenToggle != null)
            Session.I.SetFullScreen(fullScreenToggle.isOn);
    }

    public void OnShowAnimation()
    {
        Session.ShowAnimation = animationToggle.isOn;
    }

    public void OnEnableVoices()
    {
        Session.EnableVoices = voicesToggle.isOn;
    }

    /// <summary>
    /// Converts the selected option's code to a language and passes it on through the singleton
    /// instance. Any code missing from languageDict falls back to English.
    /// </summary>
    public void OnLanguageChange(TMP_Dropdown change)
    {
        string shortLang = change.options[change.value].text;
        SystemLanguage lang;
        bool isSuccess = languageDict.TryGetValue(shortLang, out lang);
        if (isSuccess)
            UIPublicPanel.I.OnLanguageChange(new LanguageIdContainer { id = (int)lang });
        else
            UIPublicPanel.I.OnLanguageChange(new LanguageIdContainer { id = (int)SystemLanguage.English });
    }

    /// <summary>
    /// When a UIPrimeController instance exists, the change goes through it; otherwise Session
    /// switches the language and GameHelper resets texts directly. Afterwards the building signs,
    /// dropdown selection, FPS label and user name are refreshed, because each holds localized
    /// text.
    /// </summary>
    public void OnLanguageChange(LanguageIdContainer container)
    {
        if (UIPrimeController.CheckInstance())
        {
            UIPrimeController.I.ChangeLanguage(container.id);
        }
        else
        {
            Session.ChangeLanguage((SystemLanguage)container.id);
            GameHelper.ResetTextLanguage();
        }
        BuildingSigns.I?.OnLanguageChange();

        ActivateLanguageButton((SystemLanguage)container.id);

        UpdateFPSText();
        SetUserName(Session.I.UserName);
    }

    public void OnFBLogin()
    {
    }

    public void Share()
    {
    }

    /// <summary>
    /// A null array closes settings. Otherwise settings close unless at least one component's
    /// transform is in allObjectsToIgnore, so an empty array closes them too.
    /// </summary>
    void OnFocusChanged(Component[] components)
    {
        bool shouldClose = components == null;
        if (!shouldClose)
        {
            shouldClose = true;

            //For each transform in selected object
            for (int i = 0; i < components.Length; i++)
            {
                if (allObjectsToIgnore.Contains(components[i].transform))
                {
                    shouldClose = false;
                    break;
                }
            }
        }

        if (shouldClose)
            ToggleSettings(false);
    }

    public void SetVisibleSettingsButton(bool visible)
    {
        if (settingsButton != null)
            settingsButton.gameObject.SetActive(visible);
    }

    /// <summary>
    /// The label is relocalized on every call, even when the button is being hidden.
    /// </summary>
    public void SetVisibleGiftButton(bool visible)
    {
        if (giftButton != null)
        {
            TMP_Text giftText = giftButton.GetComponentInChildren<TMP_Text>();
            if (giftText != null)
                giftText.text = Session.GetLanguageString("GiftButtonText");
            giftButton.gameObject.SetActive(visible);
        }
    }

    /// <summary>
    /// Closes settings before sending the claim. HandleGiftClaimResult receives the outcome.
    /// </summary>
    public void OnGiftButton()
    {
        ToggleSettings(false);
        Api.GiftApi.ClaimGift(HandleGiftClaimResult);
    }

    /// <summary>
    /// This NaughtyAttributes inspector button feeds a successful result through the normal
    /// handler, so the success path can be seen without making a claim.
    /// </summary>
    [Button("Test Gift Success Popup")]
    public void DebugShowGiftSuccess()
    {
        HandleGiftClaimResult(new Api.GiftResult
        {
            Success = true,
            Amount = 1000,
            CoinsInside = 1240,
        });
    }

    /// <summary>
    /// On success, this notifies the in-app review manager when one exists and shows the chest
    /// warning. An already claimed gift shows the next available date, inserted into the localized
    /// text with string.Format. Any other failure shows a generic error. Derived classes can
    /// override this method and the two display hooks below.
    /// </summary>
    protected virtual void HandleGiftClaimResult(Api.GiftResult result)
    {
        if (result.Success)
        {
            if (InAppReviewManager.CheckInstanceStatic(false))
                InAppReviewManager.I.OnGiftClaimed();
            ShowChestWarningAfterGift();
        }
        else if (result.AlreadyClaimed)
        {
            string formattedDate = FormatNextAvailableDate(result.NextAvailableAt);
            ShowGiftPopup(string.Format(Session.GetLanguageString("GiftAlreadyClaimedText"), formattedDate));
        }
        else
        {
            ShowGiftPopup(Session.GetLanguageString("GiftErrorText"));
        }
    }

    protected virtual void ShowChestWarningAfterGift()
    {
        HomeworkController.ShowChestWarning();
    }

    protected virtual void ShowGiftPopup(string text)
    {
        PopupController.I.Show(text, 3f);
    }

    private static string FormatNextAvailableDate(string nextAvailableAt)
    {
        return GameHelper.FormatDate(nextAvailableAt);
    }

    /// <summary>
    /// Shows exactly one of the two social buttons. Graduates, teachers and guests are skipped
    /// entirely, so their buttons keep whatever state ChangeSocialButtonVisibility left.
    /// </summary>
    public void ToggleSocialButton(bool setActiveFirst)
    {
        if (Session.I.IsGraduate || Session.I.IsTeacher || Session.I.IsGuest)
            return;

        if (setActiveFirst)
        {
            socialButton.gameObject.SetActive(true);
            socialButton1.gameObject.SetActive(false);
        }
        else
        {
            socialButton.gameObject.SetActive(false);
            socialButton1.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Scenes whose path starts with Assets/AssetsDefault are ignored. The scene at build index 1
    /// hides the settings button, and other scenes show it only outside the school app.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.path.StartsWith("Assets/AssetsDefault")) return;

        if (scene.buildIndex == 1 && settingsButton != null)
        {
            settingsButton.gameObject.SetActive(false);
        }
        else if (scene.buildIndex != 1 && activateButtons && settingsButton != null)
        {
            settingsButton.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Saves the text only while the message counts as new, so the same text is not flagged as new
    /// again. The text is displayed either way.
    /// </summary>
    private void MessageCallback(string messageStr)
    {
        if (isNewMessage)
        {
            saveFile.last_message_text = messageStr;
            saveFile.Save();
        }

        messageText.text = messageStr;
    }

    // =============================== PRIVATES ============================= //

    public void ChangeSocialButtonVisibility(bool isOn)
    {
        if (Session.I.IsGraduate || Session.I.IsTeacher || Session.I.IsGuest)
            isOn = false;

        if (activateButtons && socialButton != null)
        {
            socialButton.gameObject.SetActive(isOn);
            socialButton1.gameObject.SetActive(isOn);
        }
    }
    
    /// <summary>
    /// Re-syncs framesId from Session. The last FrameRates index is then labelled with the
    /// localized "no_limits" text instead of Application.targetFrameRate; other indices give labels
    /// such as prefix plus ": 60".
    /// </summary>
    private void UpdateFPSText()
    {
        framesId = Session.I.GetFrameRateId();

        string fps = Application.targetFrameRate.ToString();

        if (framesId == Session.FrameRates.Length - 1)
            fps = Session.GetLanguageString("no_limits");

        frameRateText.text = Session.GetLanguageString("fps_prefix") + ": " + fps;
    }

        /// <summary>
        /// Reads the live Screen.fullScreen value into the toggle when one is assigned.
        /// </summary>
        private void UpdateFullScreen()
    {
        if (fullScreenToggle != null)
        fullScreenToggle.isOn = Screen.fullScreen;
    }

    /// <summary>
    /// VSync shows as on for any nonzero vSyncCount.
    /// </summary>
    private void UpdateVSync()
    {
        vsyncToggle.isOn = QualitySettings.vSyncCount != 0;
    }
}
