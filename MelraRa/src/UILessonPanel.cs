/*
 * Lesson-scene UI controller that other scripts reach through its singleton instance. Awake
 * subscribes to LessonsController events, wires the menu, lessons, statistics, homework, settings,
 * exit and feedback buttons, and OnDestroy removes those event subscriptions. Turning the menu
 * window on pauses the school scene and resets it to the main menu panel; turning it off resumes,
 * saves the slider settings and applies them to lesson audio. ShowStat and ShowFeedBackPanel hide
 * the extra buttons and restore them through the other panel's close callback.
 */
using Api;
using Lean.Gui;
using MyScripts;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils;
using AR.Utils;
using TMPro;

public class UILessonPanel : Singleton<UILessonPanel>
{
  /// <summary>
  /// Read by Update so Escape turns the menu window on when false and off when true; it is not
  /// assigned in this class.
  /// </summary>
  public static bool isPaused;

  /// <summary>
  /// Set false by GameSceneLoaded and back to true once Session raises its school-scene-loaded
  /// callback.
  /// </summary>
  public bool CanActivePanel { get; private set; } = true;

  [Header("Для окна выхода")]
  [SerializeField] private EscPanel escPanel;
  [SerializeField] private LeanButton goExitPanelBtn;
  [Header("Для чит кнопок")]
  [SerializeField] private Text textCountLesson;
  [SerializeField] private StatesController statesController;
  [Header("Другое")]
  [SerializeField] private TMP_Text errorText;
  [SerializeField] private GameObject[] hideObjects;
  [SerializeField] private GameObject internetStatusWindow;

  public LeanWindow endLeanWindow;
  public LeanWindow nullifyLeanWindow;
  public GameObject loader;

  [Header("Для окон")]
  public GameObject menuPanel;
  public LeanWindow menuLeanWindow;
  public UIChooseLesson uIChooseLesson;
  [SerializeField] private LeanWindow lessonsLeanWindow;
  [SerializeField] private GameObject[] menuPanels;

  [Header("Для окна настроек")]
  [SerializeField] private GameObject settingsPanel;
  [SerializeField] private LeanButton settingsBtn;
  [SerializeField] private Slider soundSlider;
  [SerializeField] private Slider voiceSlider;
  [SerializeField] private LeanButton[] langButtons;

  [Header("Доп кнопки")]
  [SerializeField] private LeanButton menuBtn;
  [SerializeField] private LeanButton lessonsBtn;
  [SerializeField] private Button feedbackBtn;
  [SerializeField] private Button statBtn;
  [SerializeField] private Button homeWorkBtn;
  [SerializeField] private Button eaBtn;

  private bool _closedNulifyByButton;

  /// <summary>
  /// Anchored Y positions for the menu button, applied by MoveMenuBtn.
  /// </summary>
  private float _downYpos = -156f;
  private float _upYpos = -7f;

  public SchoolAbacusPanel abacusPanel;

  void Awake()
  {
    LessonsController.ChangedLesson += SetActiveUIElements;
    LessonsController.CurrentStateChanged += UpdateCountStatesText;

    statesController.Init();

    menuLeanWindow.OnOn.AddListener(() =>
    {
      HideAllPanelsInMenuWindow(menuPanel);

      if (SchoolSceneManager.CheckInstance())
      {
        SchoolSceneManager.I.Pause();
      }
    });

    menuLeanWindow.OnOff.AddListener(() =>
    {
      if (SchoolSceneManager.CheckInstance())
      {
        SchoolSceneManager.I.Continue();
      }

      // Settings are saved on every close, and volumes are pushed to lesson audio only when a
      // LessonsController instance exists.
      LessonCache.SaveAppSettings(GetSettingsConfig());

      if (LessonsController.CheckInstance())
      {
        LessonsController.I.controlAudio.SetSoundVolume(soundSlider.value);
        LessonsController.I.controlAudio.SetVoiceVolume(voiceSlider.value);
      }
    });

    menuBtn?.OnClick.AddListener(() => menuLeanWindow.TurnOn());
    lessonsBtn?.OnClick.AddListener(() => lessonsLeanWindow.TurnOn());
    statBtn?.onClick.AddListener(() => ShowStat());
    homeWorkBtn?.onClick.AddListener(TryGoHomework);

    settingsBtn?.OnClick.AddListener(() =>
    {
      settingsPanel.SetActive(true);
      menuPanel.SetActive(false);

      SetToggleLang();
    });

    if (goExitPanelBtn != null)
    {
      goExitPanelBtn.OnClick.AddListener(() =>
      {
        escPanel.Open();
      });
    }

    if (feedbackBtn != null)
    {
      feedbackBtn.onClick.AddListener(() => ShowFeedBackPanel());
    }

    // With Session.NO_LESSON set the menu button is hidden from the start.
    if (Session.NO_LESSON)
    {
      menuBtn.gameObject.SetActive(false);
    }
  }

  void OnDestroy()
  {
    LessonsController.ChangedLesson -= SetActiveUIElements;
    LessonsController.CurrentStateChanged -= UpdateCountStatesText;
  }

  /// <summary>
  /// Toggles feedback through UIPrimeController when present, hides the extra buttons and menu
  /// button, and restores them when the feedback panel's close callback fires.
  /// </summary>
  private void ShowFeedBackPanel()
  {
    if (Singleton<UIPrimeController>.CheckInstance())
    {
      Singleton<UIPrimeController>.I.FeedbackToggle();
    }

    SetActiveAllElements(false);
    menuBtn.gameObject.SetActive(false);

    UIFeedbackPanel.onCloseCallback += () =>
    {
      menuBtn.gameObject.SetActive(true);
      SetActiveAllElements(true);
    };
  }

  private void SetToggleLang()
  {
    if (Session.CheckInstance())
    {
      // The language enum is cast to int and compared with each button's LanguageIdContainer id,
      // so only the matching toggle is switched on.
      var lang = (int) Session.Language;

      foreach (var langButton in langButtons)
      {
        var conteinerId = langButton.gameObject.GetComponent<LanguageIdContainer>();

        // Clicking a language button passes its container to UIPublicPanel when that instance
        // exists.
        langButton.OnClick.AddListener(() =>
        {
          if (UIPublicPanel.CheckInstance())
          {
            UIPublicPanel.I.OnLanguageChange(conteinerId);
          }
        });

        if (conteinerId.id == lang)
        {
          langButton.GetComponent<LeanToggle>().On = true;
        }
      }
    }
  }

  private void TryGoHomework()
  {
    // Resets the room mode and ends any running test game before asking the school scene manager
    // to load homework, with GameSceneLoaded as its completion callback.
    School.NewRoomController.mode = School.Mode.Default;
    MelraRa.TestGame.TestStepGameManager.EndGame();

    if (SchoolSceneManager.CheckInstance())
    {
      SchoolSceneManager.I.GoHomework(GameSceneLoaded);
    }
  }

  public void GameSceneLoaded()
  {
    CanActivePanel = false;

    Singleton<UIPrimeController>.I.GoLessonPanel();

    SetActiveAllElements(false);

    MoveMenuBtn(false);

    // In the game scene, picking a game hides the menu button and resetting the game type
    // indicator shows it again.
    GameSelectionItem.clickedCallback += () =>
    {
      menuBtn.gameObject.SetActive(false);
    };
    GameTypeIndicator.resetIndicatorCallback += () =>
    {
      menuBtn.gameObject.SetActive(true);
    };

    Session.OnSchoolSceneLoadedCallback += () =>
    {
      DebugEx.Log("OnSchoolSceneLoadedCallback");

      CanActivePanel = true;
    };
  }

  void Update()
  {
    if (UnityEngine.Input.GetKeyDown(KeyCode.Escape))
    {
      if (!isPaused)
      {
        menuLeanWindow.TurnOn();
      }
      else
      {
        menuLeanWindow.TurnOff();
      }
    }
  }

  public void Quit()
  {
    // Ends an active lesson first; otherwise quits through the school scene manager, and only
    // without either falls back to Session.
    if (LessonsController.CheckInstance() && LessonsController.I.inLesson)
    {
      LessonsController.I.EndLesson();
    }
    else if (SchoolSceneManager.CheckInstance())
    {
      SchoolSceneManager.I.Quit();
    }
    else
    {
      Session.I.Quit();
    }
  }

  private void UpdateCountStatesText(int currState, int allStates)
  {
    // currState is zero-based, so state 2 of 5 is shown as "3/5".
    textCountLesson.text = (currState + 1) + "/" + allStates;
  }

  public void SetActiveUIElements()
  {
    // These objects are visible only outside a lesson.
    foreach (var o in hideObjects)
    {
      o.SetActive(!LessonsController.I.inLesson);
    }

    // The counter and state controls follow inLesson only in teacher mode or when skip/back
    // buttons are enabled; otherwise they keep their current state.
    if (LessonsController.I.isTeacherMode || LessonsController.I.showSkipBackButtons)
    {
      textCountLesson.gameObject.SetActive(LessonsController.I.inLesson);
      statesController.gameObject.SetActive(LessonsController.I.inLesson);
    }
  }

  public void ShowErrorText(string error)
  {
    // Errors are displayed only in teacher mode; otherwise the call does nothing.
    if (!LessonsController.I.isTeacherMode)
    {
      return;
    }

    errorText.gameObject.SetActive(true);
    errorText.text = error;
  }

  public void ShowStat()
  {
    if (Singleton<UIPrimeController>.CheckInstance())
    {
      Singleton<UIPrimeController>.I.GoSorobanStatPanel();
    }

    SetActiveAllElements(false);
    menuBtn.gameObject.SetActive(false);

    UIStatPanel.onCloseCallback += () =>
    {
      menuBtn.gameObject.SetActive(true);
      SetActiveAllElements(true);
    };
  }

  public void SetNullifyWindowText()
  {
    // With setFirst the window asks for the lesson's first operand; otherwise 0 selects the
    // localized reset text.
    if (LessonsController.I.setFirst)
    {
      SetNullifyWindowText(LessonsController.I.GetFirsNumOperation());
    }
    else
    {
      SetNullifyWindowText(0);
    }
  }

  public static void SetNullifyWindowText(int number)
  {
    // Without an instance the number is only logged.
    if (!CheckInstance())
    {
      DebugEx.Log("Ожидаем ввода: " + number);
      return;
    }

    var textMesh = I.nullifyLeanWindow.GetComponentInChildren<TMP_Text>();

    if (number == 0)
    {
      textMesh.text = Session.GetLanguageString("ResetAbacusText");
      return;
    }

    // Any non-zero number is inserted into a fixed prompt.
    textMesh.text = string.Format("Выставь число {0}", number);
  }

  public bool CheckNulifyWindow()
  {
    return nullifyLeanWindow.On;
  }

  public void CloseNulifyWindow(bool fromButtom = false)
  {
    // Kept in a field so the delayed check sees the latest close; a later call without the button
    // flag cancels a pending reopen.
    _closedNulifyByButton = fromButtom;

    nullifyLeanWindow.TurnOff();

    if (fromButtom)
    {
      // Half a second later the window turns on again if the last close came from the button and
      // TestStepGameManager.CurrentValue is not 0.
      ApiHelper.helper.Invoke(() =>
      {
        if (_closedNulifyByButton && MelraRa.TestGame.TestStepGameManager.CurrentValue != 0)
        {
          nullifyLeanWindow.TurnOn();
        }
      }, .5f);
    }
  }

  public void HideAllPanelsInMenuWindow(GameObject firstPanel)
  {
    // Every menu panel is hidden first, so only firstPanel ends up active even when it is in the
    // list.
    foreach (GameObject panel in menuPanels)
    {
      panel.SetActive(false);
    }

    firstPanel.SetActive(true);
  }

  public void SetAudioSliders(float sound, float voice)
  {
    soundSlider.value = sound;
    voiceSlider.value = voice;
  }

  public SettingsConfig GetSettingsConfig()
  {
    // Voice volume is passed first and sound second.
    return new SettingsConfig(voiceSlider.value, soundSlider.value);
  }

  public void SetActiveIntStatWind()
  {
    internetStatusWindow.SetActive(true);
  }

  /// <summary>
  /// The five extra buttons always switch together; a missing one stops the loop with a null
  /// reference.
  /// </summary>
  public void SetActiveAllElements(bool flag)
  {
    statBtn.gameObject.SetActive(flag);
    homeWorkBtn.gameObject.SetActive(flag);
    lessonsBtn.gameObject.SetActive(flag);
    feedbackBtn.gameObject.SetActive(flag);
    eaBtn.gameObject.SetActive(flag);
  }

  public void MoveMenuBtn(bool isUp)
  {
    // Only Y changes and X is kept: up puts the button at -7, down at -156.
    RectTransform btnTransform = menuBtn.GetComponent<RectTransform>();

    if (isUp)
    {
      btnTransform.anchoredPosition = new Vector2(btnTransform.anchoredPosition.x, _upYpos);
    }
    else
    {
      btnTransform.anchoredPosition = new Vector2(btnTransform.anchoredPosition.x, _downYpos);
    }
  }
}
