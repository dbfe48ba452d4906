/*
 * Runs one multiplication round on the soroban screen. OnStartGame prepares the panel and requests
 * a sequence, either from the quest API or from the session. SequenceReceived may hook the
 * connected device's digit and button events and run a lead-in before Preset. InitGame then resets
 * the answer field, timer and abacus and hands everything to the injected IGame. A submit goes
 * from OnSubmit to IGame.ConfirmAnswer, and the pending actions in activeCallbacks decide when
 * Notify may run RestOfSubmitProcess. Finish stops the show-time coroutine and either hands the
 * GameStat once to the caller's returnAction or re-runs Init.
 */
using Api;
using Api.Types;
using AR.Utils;
using MelraRa;
using MelraRa.TestGame;
using JetBrains.Annotations;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UISorobanMultiplyPanel : Replay, IGameStarter, IReusable, ICallback, ISubmitAcceptor
{
    [SerializeField]
    private RectTransform multiplyGamePanel;
    [SerializeField]
    private RectTransform firstPanel;
    [SerializeField]
    private Image timerBGImage;
    [SerializeField]
    private Image timerImage;
    [SerializeField]
    private TMP_InputField answerInput;
    [SerializeField]
    private Color activeColor, textComponentColor;
    [SerializeField]
    private TextMeshProUGUI dateText;
    [SerializeField]
    private GameObject inGameCountBckg;
    [SerializeField]
    private TextMeshProUGUI inGameCountText;
    [SerializeField]
    private RectTransform anotherTryPanel;
    [SerializeField]
    private TextMeshProUGUI repeatText;
    /// <summary>
    /// Unity finds the method by this string in InvokeRepeating and CancelInvoke, so it must stay
    /// equal to the BlinkR method's name; it is also passed on to game.Init.
    /// </summary>
    private const string BlinkRMethodName = "BlinkR";
    /// <summary>
    /// Stored by Preset so that Reuse can replay the same game and response.
    /// </summary>
    private object[] reusableArgs;
    private IGame game;
    private INumpadInput numpadInput;
    /// <summary>
    /// True until InitGame finishes setting up a round, and true again as soon as OnSubmit runs;
    /// while it is true, OnGameQuit returns at once and the auto-homework countdown in Update is
    /// paused.
    /// </summary>
    private bool blockExit = true;
    /// <summary>
    /// Reported through IsReplay; set to true on each OnStartGame and to false by DeactivateReplay.
    /// </summary>
    private bool anotherTry = true;
    /// <summary>
    /// Rounds left: set from GamesToPlay in OnReset, passed by ref to game.RestConfirmAnswer, and
    /// used in InitGame to pick the multiplier.
    /// </summary>
    private int gameCount;
    /// <summary>
    /// Seconds allowed for the answer; OnSubmit and OnDenyReplay report total minus the remaining
    /// answerTimer as the time used.
    /// </summary>
    private float answerTimerTotal;
    private float answerTimer;
    /// <summary>
    /// Stopped before every new round and in Finish, so that an earlier coroutine cannot hide the
    /// knuckles during a later round.
    /// </summary>
    private Coroutine showTimeCrt;
    private SequenceMultiplyResponse currentResponse;
    private Action<GameStat> returnAction;
    private AbacusController abacusCtrl;
    private GameSettings gameSettings;
    /// <summary>
    /// Created lazily in InitGame; Notify, OnDenyReplay and DeactivateReplay dereference it, so
    /// they rely on InitGame having run first.
    /// </summary>
    [CanBeNull]
    private ActiveCallbacks activeCallbacks;
    // ----------------------------------------------------------------------------------------------------
    public override bool IsReplay
    {
        get
        {
            return anotherTry;
        }
    }
    #region Init Methods
    /// <summary>
    /// Init multiplication panel
    /// </summary>
    /// <param name="defaultNumpad"></param>
    public void Init(INumpadInput defaultNumpad)
    {
        Singleton<UIPrimeController>.I.profilePanel.ToggleUserNameDisplay(false);
        numpadInput = defaultNumpad;
        abacusCtrl = Singleton<DisplayController>.I.abacus;
        // gameSettings is fetched lazily here and in OnReset; OnStartGame and InitGame use it
        // without this check, so one of these must run before them.
        if (!gameSettings)
            gameSettings = Singleton<DisplayController>.I.gameSettings;
        if (Session.ShowAnimation)
        {
            Singleton<SorobanAnimator>.I.Hello(null);
        }
        gameSettings.ResetMultiplication();
        // numpadInput must already be set, because HideAllSubPanels deactivates its object.
        HideAllSubPanels();
        abacusCtrl.ToggleKnuckles(true);
        Singleton<DisplayController>.I.GoSettings();
        answerInput.text = string.Empty;
        answerInput.textComponent.color = textComponentColor;
        dateText.text = gameSettings.HWDateStr;
        answerInput.readOnly = true;
        answerInput.interactable = false;
        // Stops the replay blink that OnAcceptReplay may have left running.
        CancelInvoke(BlinkRMethodName);
        repeatText.gameObject.SetActive(false);
        anotherTryPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// used when changing the statistic date or leaving statistic
    /// </summary>
    public void OnReset()
    {
        if (!gameSettings)
            gameSettings = Singleton<DisplayController>.I.gameSettings;
        gameSettings.ResetMultiplication();
        gameCount = gameSettings.GamesToPlay;
    }

    /// <summary>
    /// Workflow-Quit
    /// </summary>
    public void OnQuit()
    {
        var manager = Singleton<ESManager>.I;
        // Unsubscribing first keeps device input from writing into the numpad after the game ends.
        manager.OnDigitsChanged -= OnDigitsChanged;
        manager.OnButtonPressed -= OnButtonPressed;
        TestStepGameManager.EndGame();
        OnReset();
        Singleton<GameSelection>.I.GoStandardGames();
        Singleton<GameTypeIndicator>.I.ResetIndicator();
    }
    /// <summary>
    /// Used in workflow-quit
    /// </summary>
    public void FeedbackToggle()
    {
        Singleton<UIPrimeController>.I.FeedbackToggle();
    }

    /// <summary>
    /// Quit and show statistics
    /// </summary>
    public void GoStatPanel()
    {
        Singleton<UIPrimeController>.I.GoSorobanStatPanel();
    }

    public void OnGameQuit()
    {
        // While blockExit is set, no round is running or an answer is already submitted, so
        // quitting is ignored.
        if (blockExit)
        {
            return;
        }
        var manager = Singleton<ESManager>.I;
        manager.OnDigitsChanged -= OnDigitsChanged;
        manager.OnButtonPressed -= OnButtonPressed;
        TestStepGameManager.EndGame();
        game.OnInterrupt();
        Singleton<UIPublicPanel>.I.ToggleSocialButton(false);
    }
    #endregion
    public void Preset(params object[] args)
    {
        // args[0] must be an IGame and args[1] a SequenceMultiplyResponse; any other type makes
        // the cast throw.
        reusableArgs = args;
        game = (IGame)args[0];
        InitGame((SequenceMultiplyResponse)args[1]);
    }
    public void Reuse()
    {
        Preset(reusableArgs);
    }

    /// <summary>
    /// Replay function
    /// </summary>
    public void NextGame()
    {
        // Reuses the game, numpad and returnAction stored by the previous OnStartGame.
        OnStartGame(GameType.Multiply, game, numpadInput, returnAction);
    }

    /// <summary>
    /// Passes the GameStat object to the return action, or re-initializes the panel if there is none
    /// </summary>
    /// <param name="gameStat">Object of data containing read-only properties of statistic.</param>
    public void Finish(GameStat gameStat)
    {
        Singleton<Session>.I.PlayingStopped();
        Singleton<GameTypeIndicator>.I.ToggleTrigger(true);
        if (showTimeCrt != null)
            StopCoroutine(showTimeCrt);
        // With no caller to return to, the panel goes back to its setup state.
        if (returnAction == null)
        {
            Init(numpadInput);
            return;
        }
        returnAction(gameStat);
        // Cleared after the call, so a second Finish re-initialises the panel instead of notifying
        // the caller twice.
        returnAction = null;
    }

    public void OnStartGame(GameType gameType, IGame game, INumpadInput numpadInput, Action<GameStat> returnAction = null)
    {
        Singleton<GameTypeIndicator>.I.ToggleTrigger(false);
        dateText.text = gameSettings.HWDateStr;
        this.game = game ?? throw new NullReferenceException("Injection is Null");
        this.numpadInput = numpadInput ?? throw new NullReferenceException("Injection is Null");
        this.returnAction = returnAction;
        Singleton<DisplayController>.I.GoAbacusGame();
        if (showTimeCrt != null)
            StopCoroutine(showTimeCrt);
        HideAllSubPanels();
        // The timer bar is shown only for auto homework, the same condition under which Update
        // counts down.
        timerBGImage.gameObject.SetActive(Singleton<Session>.I.IsHomeworkSet && Singleton<Session>.I.HomeworkType == HomeworkType.Auto);
        ActivateGamePanel();
        SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.GameActionMultiply);
        Singleton<UIPrimeController>.I.profilePanel.DisableUserNameDisplay();
        Singleton<UIPrimeController>.I.GoLoadingPanel();
        anotherTry = true;
        // In quest mode the numbers come from the quest; otherwise the session is asked for a
        // sequence built from the configured multipliers and capacity.
        if (gameSettings.IsQuestActive)
            HomeworkApi.GetQuestSequence(QuestSequenceReceived);
        else
            Singleton<Session>.I.RequestMultiplicationSequence(gameSettings.Multipliers.ToArray(), (int)gameSettings.Capacity, (x) => SequenceReceived(x));
    }

    public void OnCapacity()
    {
        HideAllSubPanels();
    }

    public void UpdateGameCount(int change)
    {
        // The argument is the new count, not a difference.
        gameCount = change;
        UpdateInGameCountText();
    }

    public void OnManualAnswerUpdate()
    {
        answerInput.text = answerInput.text.Trim();
    }

    public void OnManualSubmit()
    {
        // The numpad submits only while it is visible; the field is locked only when something was
        // typed, so an empty answer stays editable.
        if (numpadInput.MyObject.activeSelf)
        {
            numpadInput.OnSubmit();
        }
        if (answerInput.text.Length > 0)
        {
            answerInput.interactable = false;
        }
    }

    public void OnSubmit()
    {
        blockExit = true;
        if (TestStepGameManager.IsStepGameActive())
        {
            // With abacus 23 and factor 4 the expected answer is 92; input that is not an integer
            // is never counted as correct.
            bool parseSuccess = int.TryParse(answerInput.text, out int answer);
            var correctAnswer = currentResponse.abacus * currentResponse.factor;
            bool correct = parseSuccess && answer == correctAnswer;
            TestStepGameManager.ShowNumberHint((uint)correctAnswer, correct);
            // The step game is ended one second later, giving the hint time to show.
            ApiHelper.GetHelper().Invoke(TestStepGameManager.EndGame, 1f);
        }
        numpadInput.IsInteractable = false;
        // With a 30 s total and 12.6 s left, 17.4 s have passed, which the int cast turns into 17.
        var timePassed = answerTimerTotal - answerTimer;
        game.ConfirmAnswer((int)timePassed);
    }

    public void OnHelp()
    {
        // Help is ignored while any clip is playing on the audio source.
        if (Singleton<AudioController>.I.ASource.isPlaying)
        {
            return;
        }
        Singleton<AudioController>.I.PlayMultiplyHelp(currentResponse.factor);
    }
    public void SequenceReceived(SequenceMultiplyResponse response, bool isNew = true)
    {
        // Without a connected device the round starts at once, with no event hooks and no lead-in.
        if (!Singleton<ESManager>.I.IsSelectedConnected)
        {
            Preset(game, response);
            return;
        }

        var manager = Singleton<ESManager>.I;
        // Removing each handler before adding it keeps repeated calls, such as replays, from
        // subscribing twice.
        manager.OnDigitsChanged -= OnDigitsChanged;
        manager.OnDigitsChanged += OnDigitsChanged;
        manager.OnButtonPressed -= OnButtonPressed;
        manager.OnButtonPressed += OnButtonPressed;
        Singleton<UIPrimeController>.I.GoLoadingPanel(false);
        // The coroutine gets the expected product, the show time and whether the sequence is new;
        // Preset runs only from its completion callback.
        ApiHelper.StartCoroutine(TestGameHelper.StartOtherGame(
            response.abacus * response.factor,
            gameSettings.ShowTime,
            isNew,
            () => Preset(game, response)));
    }

    private void QuestSequenceReceived(GameSequence sequence)
    {
        // The first operation becomes the abacus number and the second the factor, so the sequence
        // needs at least two operations.
        var response = new SequenceMultiplyResponse()
        {
            abacus = sequence.operations[0].GetNumber(),
            factor = sequence.operations[1].GetNumber(),
            questSequence = sequence,
        };
        SequenceReceived(response);
    }

    /// <summary>
    /// A device button press counts as a submit only while the numpad is visible.
    /// </summary>
    private void OnButtonPressed(TorleLix soroban, int count)
    {
        if (numpadInput.MyObject.activeSelf)
        {
            numpadInput.OnSubmit();
        }
    }

    /// <summary>
    /// Mirrors the device's current value into the visible numpad field.
    /// </summary>
    private void OnDigitsChanged(TorleLix soroban, int value)
    {
        if (numpadInput.MyObject.activeSelf)
        {
            numpadInput.InputObj.text = value.ToString();
        }
    }

    /// <summary>
    /// Shows a sequence for given parameters and initializes the UI
    /// </summary>
    /// <param name="response"></param>
    private void InitGame(SequenceMultiplyResponse response)
    {
        Singleton<UIPrimeController>.I.GoLoadingPanel(false);
        if (activeCallbacks == null)
            activeCallbacks = new ActiveCallbacks();
        // The timer total is set before the null check, so even a null response resets the timer.
        if (gameSettings.IsQuestActive && response?.questSequence != null)
            answerTimerTotal = response.questSequence.GetTotalTime();
        else
            answerTimerTotal = gameSettings.GameTime;
        this.answerTimer = answerTimerTotal;
        // A null response leaves the loading panel hidden and starts no round.
        if (response == null)
            return;
        if (showTimeCrt != null)
            StopCoroutine(showTimeCrt);
        abacusCtrl.ToggleKnuckles(true);
        this.currentResponse = response;
        answerInput.text = string.Empty;
        answerInput.textComponent.color = textComponentColor;
        answerInput.interactable = true;
        answerInput.readOnly = false;
        answerInput.Select();
        answerInput.ActivateInputField();
        if (!Singleton<Session>.I.IsHomeworkSet && !gameSettings.IsQuestActive)
        {
            // Outside homework and quests the factor cycles through Multipliers: GamesToPlay 10,
            // gameCount 7 and Multipliers [3, 5] give (10 − 7) % 2 = 1, so the factor is 5. An
            // empty list makes the modulo throw.
            int localGamesDone = (gameSettings.GamesToPlay - gameCount) % gameSettings.Multipliers.Count;
            currentResponse.factor = gameSettings.Multipliers[localGamesDone];
        }
        abacusCtrl.SetFactor(currentResponse.factor);
        answerInput.text = string.Empty;
        abacusCtrl.AnimateNumber(currentResponse.abacus);
        // Clears any actions left from the previous round before marking Start as pending.
        activeCallbacks.Reset();
        activeCallbacks.Add(CallbackAction.Start);
        Singleton<Session>.I.StartTimer();
        // From here the player may quit, and the auto-homework countdown runs.
        blockExit = false;
        // A ShowTime of 0 keeps the abacus knuckles visible for the whole round.
        if (gameSettings.ShowTime != 0)
            showTimeCrt = StartCoroutine(ShowTimeWait());
        // numpad activation
        numpadInput.Init(answerInput, this);
        numpadInput.IsInteractable = true;
        // game init activating
        game.Init(this, gameSettings, activeCallbacks, currentResponse, abacusCtrl, showTimeCrt, repeatText, answerInput, BlinkRMethodName, anotherTryPanel);
    }
    #region Callback methods
    public void Notify(bool isOk, CallbackAction callbackAction)
    {
        // A failed action is logged and stays pending, so the submit never finishes.
        if (!isOk)
        {
            Utils.LogHelper.ReportWarning(string.Format("Received {0} on {1} callback action!", isOk, callbackAction));
            return;
        }
        // RestOfSubmitProcess runs only when this action was pending and was the last one; an
        // unknown action or remaining ones stop here.
        if (!activeCallbacks.Finish(callbackAction) || activeCallbacks.IsNotEmpty())
            return;
        RestOfSubmitProcess();
    }
    #endregion
    public override void OnAcceptReplay()
    {
        // The round is replayed with the same response and isNew set to false, while the R label
        // blinks once a second.
        base.OnAcceptReplay();
        repeatText.gameObject.SetActive(true);
        InvokeRepeating(BlinkRMethodName, 1.0f, 1.0f);
        Singleton<Session>.I.RevertTimer();
        SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.GameActionOverallView);
        SequenceReceived(currentResponse, isNew: false);
    }
    public override void OnDenyReplay()
    {
        base.OnDenyReplay();
        // DataSave is marked pending before the write, so its later Notify can complete the
        // submit.
        activeCallbacks.Add(CallbackAction.DataSave);
        int correctAnswer = currentResponse.abacus * currentResponse.factor;
        // An answer that cannot be parsed is recorded as -1.
        if (!int.TryParse(answerInput.text.Trim(), out int answer))
            answer = -1;
        Singleton<HomeworkController>.I.RegisterResult(
            GameType.Multiply,
            this,
            correctAnswer,
            answer,
            (int)(answerTimerTotal - answerTimer),
            currentResponse.factor);
    }
    #region Leftover from UI data passing
    /// <summary>
    /// Resets to the pre-game view; numpadInput must be set before this is called.
    /// </summary>
    public void HideAllSubPanels()
    {
        firstPanel.gameObject.SetActive(true);
        SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.PreGame);
        multiplyGamePanel.gameObject.SetActive(false);
        numpadInput.MyObject.SetActive(false);
        Singleton<UIPublicPanel>.I.ToggleSocialButton(false);
    }
    protected override void DeactivateReplay()
    {
        anotherTry = false;
        // Finishing SubmitWait lets a pending submit continue once the replay offer is gone.
        activeCallbacks.Finish(CallbackAction.SubmitWait);
        anotherTryPanel.gameObject.SetActive(false);
    }
    #endregion
    private void Update()
    {
        // Counts down only in auto homework and only while a round is active.
        if (Singleton<Session>.I.IsHomeworkSet && Singleton<Session>.I.HomeworkType == HomeworkType.Auto && !blockExit)
        {
            // Fill shows the remaining share, e.g. 15 s of 30 gives 0.5.
            timerImage.fillAmount = answerTimer / answerTimerTotal;
            answerTimer -= Time.deltaTime;
            // While the time is at or below zero and blockExit is still false, OnManualSubmit is
            // called on every frame.
            if (answerTimer <= 0)
            {
                OnManualSubmit();
            }
        }
        // Return and keypad Enter submit only while the answer field is interactable.
        if (answerInput.interactable && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)))
        {
            OnManualSubmit();
        }
    }
    private void ActivateGamePanel()
    {
        firstPanel.gameObject.SetActive(false);
        multiplyGamePanel.gameObject.SetActive(true);
        numpadInput.Init(answerInput, this);
        Singleton<UIPublicPanel>.I.ToggleSocialButton(true);
    }
    private void UpdateInGameCountText()
    {
        // The count is shown for the olympic game or outside auto homework, and never to guests.
        bool olymp = typeof(SorobanOlympicGame) == game?.GetType();
        bool challengeMode = Singleton<Session>.I.HomeworkType != HomeworkType.Auto;
        bool showCount = (olymp || challengeMode) && !Singleton<Session>.I.IsGuest;
        inGameCountBckg.SetActive(showCount);
        inGameCountText.text = showCount ? gameCount.ToString() : string.Empty;
    }
    private void RestOfSubmitProcess()
    {
        // The game may change gameCount through the ref before the label is refreshed.
        game.RestConfirmAnswer(ref gameCount);
        UpdateInGameCountText();
    }
    private IEnumerator ShowTimeWait()
    {
        // After ShowTime seconds the knuckles are hidden, so the number must be remembered.
        yield return new WaitForSeconds(gameSettings.ShowTime);
        abacusCtrl.ToggleKnuckles(false);
    }
    private void BlinkR()
    {
        // Called once a second by InvokeRepeating, which makes the replay label blink.
        repeatText.gameObject.SetActive(!repeatText.gameObject.activeSelf);
    }
}
