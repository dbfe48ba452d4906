/*
 * Runs one round of a soroban-style arithmetic drill on a Unity UI panel. Preset unpacks a
 * positional argument array into Init, which resets the board, sums the terms into the expected
 * answer, prepares audio, hands shared state to the game object and starts the ReadySteadyGo
 * coroutine. That coroutine counts in with beeps and shows the terms, all at once (inline) or one
 * by one, optionally pacing them on a connected device through TestGameHelper, then activates
 * answer input. Answers leave through OnSubmit or the replay accept and deny paths, and Notify
 * lets the game finish confirming once no callback actions are pending. Device event handlers are
 * attached in ReadySteadyGo and detached by EsClear.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Api;
using Api.Types;
using AR.Utils;
using DG.Tweening;
using MelraRa;
using MelraRa.TestGame;
using Mono.Data.Sqlite;
using Tymski;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using TMPro;
using Utils;
using Object = UnityEngine.Object;

public class UISorobanGamePanel : Replay, IReusable, ICallback, ISubmitAcceptor
{
    [SerializeField] private TextMeshProUGUI dateText;
    [SerializeField] private Sprite[] calculateTypes;
    /// <summary>
    /// Hidden by Init and DeactivateReplay; also handed to game.Init.
    /// </summary>
    [SerializeField] private RectTransform anotherTryPanel;
    /// <summary>
    /// Blinked once per second by BlinkR while a repeated round runs.
    /// </summary>
    [SerializeField] private TextMeshProUGUI repeatText;
    [SerializeField] private GameObject inGameCountBckg;
    [SerializeField] private TextMeshProUGUI inGameCountText;
    [SerializeField] private TMP_InputField answerInput;
    [SerializeField] private TextMeshProUGUI numberText;
    [SerializeField] private Image backgroundImage;

    /// <summary>
    /// Unity's Invoke API finds the method by this string, and game.Init receives it too, so
    /// renaming BlinkR without updating this silently stops the blinking.
    /// </summary>
    private const string BlinkRMethodName = "BlinkR";

    [NonSerialized] public IGame game;
    private INumpadInput numpadInput;

    private Action<GameStat> returnAction;

    public Sprite[] CalculateTypes { get { return calculateTypes; } }

    public override bool IsReplay { get { return anotherTry; } }

    /// <summary>
    /// Holds the last Preset array so Reuse can replay it and OnAcceptReplay can read the game type
    /// at index 3.
    /// </summary>
    private object[] reusableArgs;

    private int[] sequence;
    private float delay;
    /// <summary>
    /// True only when one-string display was requested and there are at most 20 terms; 25 terms are
    /// shown one at a time even with oneString set.
    /// </summary>
    private bool inline;
    /// <summary>
    /// Captured from the board text colour on the first Init only; the default all-zero struct
    /// value marks it as not yet captured.
    /// </summary>
    private Color defaultColor;
    /// <summary>
    /// Passed by ref to game.RestConfirmAnswer, which may change it; shown on screen only for
    /// SorobanOlympicGame.
    /// </summary>
    private int gameCount;
    private string date;
    /// <summary>
    /// True when the calculate argument is 1; on a connected device it replaces per-step answer
    /// checks with the nullify-window wait in WaitSimulator.
    /// </summary>
    private bool mind;
    private GameSequence questSequence;
    /// <summary>
    /// Set when the terms start showing: realtimeSinceStartup for SorobanOlympicGame, Time.time
    /// otherwise; passed to game.ConfirmAnswer.
    /// </summary>
    private float startTime;
    /// <summary>
    /// Set once an answer is submitted so OnClose does nothing; cleared by Init.
    /// </summary>
    private bool blockExit;
    private BoardController boardCtrl;
    private GameSettings gameSettings;
    /// <summary>
    /// Pending callback actions; Notify continues only after the last one finishes.
    /// </summary>
    private ActiveCallbacks activeCallbacks;
    private Api.Types.Operation[] operations;
    /// <summary>
    /// Total display time of an inline round; the mind-mode wait uses it instead of the per-term
    /// delay.
    /// </summary>
    private float totalDelay;

    /// <summary>
    /// Argument layout: 0 game, 1 numpad, 2 int[] terms, 3 GameType, 4 float delay, 5 repeat, 6
    /// oneString, 7 isNew, 8 gameCount, 9 date, 10 calculate id, 11 return action, optional 12
    /// GameSequence. Unboxing needs exact types, so a boxed int or double at index 4 throws
    /// InvalidCastException.
    /// </summary>
    public void Preset(params object[] args)
    {
        reusableArgs = args;

        game = (IGame)args[0];
        numpadInput = (INumpadInput)args[1];
        returnAction = (Action<GameStat>)args[11];
        Init((int[])args[2], (GameType)args[3], (float)args[4], (bool)args[5], (bool)args[6], (bool)args[7],
            (int)args[8], (string)args[9], (int)args[10], args.Length > 12 ? (GameSequence)args[12] : null);
    }

    /// <summary>
    /// Replays the stored array unchanged, so the isNew flag at index 7 keeps its earlier value.
    /// </summary>
    public void Reuse()
    {
        Preset(reusableArgs);
    }

    public void OnManualAnswerUpdate()
    {
        answerInput.text = answerInput.text.Trim();
    }

    public void OnSubmit()
    {
        // Text that does not parse counts as -1.
        if (!int.TryParse(answerInput.text, out var value))
        {
            value = -1;
        }

        if (value != nextCorrectAnswer)
        {
            TestStepGameManager.ShowHint();
        }

        // EndGame runs one second later through ApiHelper instead of immediately.
        ApiHelper.GetHelper().Invoke(() => { TestStepGameManager.EndGame(); }, 1f);

        var esManager = ESManager.I;
        esManager.OnDigitsChanged -= OnDigitsChanged;
        blockExit = true;
        // Stops the display coroutine if it is still running, so no further terms or input
        // activation follow the submit.
        if (readySteadyGoCrt != null)
        {
            StopCoroutine(readySteadyGoCrt);
        }
        numpadInput.MyObject?.SetActive(false);
        answerInput.gameObject.SetActive(false);
        backgroundImage.enabled = false;
        // The game receives the expected sum and the start time; the typed value is used above
        // only to decide whether to show the hint.
        game.ConfirmAnswer(nextCorrectAnswer, startTime);
    }

    public void NextGame()
    {
        UIPrimeController.I.GoLoadingPanel(true);
        UIPrimeController.I.sorobanPanel.NextGame();
    }
    /// <summary>
    /// Invokes the return action at most once, because it is cleared after the call.
    /// </summary>
    public void Finish(GameStat gameStat)
    {
        if (returnAction == null)
            return;
        returnAction(gameStat);
        returnAction = null;
    }

    public override void OnAcceptReplay()
    {
        base.OnAcceptReplay();
        Session.I.RevertTimer();
        // Rebuilds the arguments with isNew false, so Init starts blinking and skips audio
        // rebuilding. CalculateId is the value Init stored last time, and with no index 12 the
        // quest sequence becomes null.
        Preset(game, numpadInput, sequence, reusableArgs[3], delay, repeat, inline, false, gameCount, date, gameSettings.CalculateId, returnAction);
    }

    public override void OnDenyReplay()
    {
        base.OnDenyReplay();
        boardCtrl.SetNumberString(nextCorrectAnswer.ToString());
        // Adds DataSave as pending, so Notify waits for that save before calling
        // RestConfirmAnswer.
        activeCallbacks.Add(CallbackAction.DataSave);
        int answer;
        if (!int.TryParse(answerInput.text, out answer))
        {
            answer = -1;
        }
        // Registers the expected sum with the typed answer, or -1 when it does not parse.
        HomeworkController.I.RegisterResult(game.GameType, this, nextCorrectAnswer, answer, 0, 0);
    }

    /// <summary>
    /// Ignored after a submit. Otherwise it ends the step game, detaches device handlers and
    /// interrupts the game. It reselects the game type when DisplayController or its manual starter
    /// game is absent.
    /// </summary>
    public void OnClose()
    {
        if (blockExit)
        {
            return;
        }
        TestStepGameManager.EndGame();
        EsClear();
        gameActive = false;
        game.OnInterrupt();
        if (Singleton<DisplayController>.I?.ManualStarter?.game == null)
        {
            GameSelectionItem.SelectGame(game.GameType);
        }
    }

    /// <summary>
    /// If Start and DataSave are pending, notifying Start only removes it. Notifying DataSave then
    /// empties the set and runs RestConfirmAnswer. Failed or unexpected actions only log a warning.
    /// </summary>
    public void Notify(bool isOk, CallbackAction callbackAction)
    {
        if (!isOk)
        {
            LogHelper.ReportWarning($"Received {isOk} on {callbackAction} callback action!");
            return;
        }

        var res = activeCallbacks.Finish(callbackAction);
        if (!res)
        {
            LogHelper.ReportWarning("Tried to finish wrong action [" + callbackAction + "]");
        }

        if (!res || activeCallbacks.IsNotEmpty())
        {
            return;
        }

        game.RestConfirmAnswer(ref gameCount);
        UpdateInGameCountText();
    }

    /// <summary>
    /// Finishes SubmitWait directly rather than through Notify, so RestConfirmAnswer is not
    /// triggered from here.
    /// </summary>
    protected override void DeactivateReplay()
    {
        anotherTry = false;
        activeCallbacks.Finish(CallbackAction.SubmitWait);
        anotherTryPanel.gameObject.SetActive(false);
    }

    private bool repeat = true;
    /// <summary>
    /// Stays -1 until Init sums the terms.
    /// </summary>
    private int nextCorrectAnswer = -1;
    private bool anotherTry = true;

    /// <summary>
    /// Enter submits through the numpad only while the answer field exists and is interactable, and
    /// never for SorobanOlympicGame; the bool test uses Unity's destroyed-object check.
    /// </summary>
    private void Update()
    {
        if (!answerInput)
        {
            return;
        }

        if (!answerInput.interactable)
        {
            return;
        }

        if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter))
        {
            if (game?.GetType() != typeof(SorobanOlympicGame))
            {
                OnManualSubmit();
            }
        }
    }

    private void Init(int[] sequence,
        GameType gameType,
        float delay,
        bool repeat,
        bool oneString,
        bool isNew,
        int gameCount,
        string dateStr,
        int calculate,
        GameSequence questSequence = null)
    {
        if (activeCallbacks == null)
        {
            activeCallbacks = new ActiveCallbacks();
        }

        Singleton<GameTypeIndicator>.I?.ToggleTrigger(false);
        Singleton<UIPublicPanel>.I?.ToggleSocialButton(false);

        boardCtrl = Singleton<DisplayController>.I.board;

        if (gameSettings == null)
            gameSettings = Singleton<DisplayController>.I.gameSettings;

        // Only captures the colour while it still has the default value, so later rounds keep the
        // first colour.
        if (defaultColor.Equals(new Color(0, 0, 0, 0)))
            defaultColor = boardCtrl.numberText.color;

        numpadInput.MyObject?.SetActive(false);

        this.sequence = sequence;
        this.delay = delay;
        this.repeat = repeat;
        inline = oneString && sequence.Length <= 20;

        this.gameCount = gameCount;
        this.date = dateStr;
        this.mind = calculate == 1;
        this.questSequence = questSequence;

        // Written into the shared settings; OnAcceptReplay reads it back from there.
        gameSettings.CalculateId = calculate;

        boardCtrl.DeactivateInput();
        answerInput.gameObject.SetActive(false);
        backgroundImage.enabled = false;

        UpdateInGameCountText();

        // The date is shown only when it is non-empty and the session has homework set.
        if (string.IsNullOrEmpty(dateStr) || !Session.I.IsHomeworkSet)
        {
            dateText.text = String.Empty;
        }
        else
        {
            dateText.text = dateStr;
        }

        var place = SceneCameraPlace.GameActionCloseView;

        SceneCamera.Instance.SetCameraPlace(place, null, CameraSpeed.Normal);
        boardCtrl.ResetBoard();
        boardCtrl.ResetColor();
        boardCtrl.SetNumberString(boardCtrl.inputField.text);

        blockExit = false;

        nextCorrectAnswer = 0;

        // Expected answer is the plain sum, e.g. {5, -2, 7} gives 10.
        for (var i = 0; i < sequence.Length; i++)
            nextCorrectAnswer += sequence[i];

        boardCtrl.numberText.gameObject.SetActive(false);
        boardCtrl.inputField.gameObject.SetActive(false);
        boardCtrl.inputField.interactable = false;
        anotherTryPanel.gameObject.SetActive(false);

        // A new round builds audio from the quest operations when a quest with operations is
        // active, and from the terms otherwise. It also resets anotherTry and stops blinking. A
        // repeated round starts blinking after 1 s, then every second.
        if (isNew)
        {
            if (gameSettings.IsQuestActive && questSequence != null && questSequence.operations.Length != 0)
            {
                AudioController.I.CreateAudioArray(questSequence.operations, false, false);
            }
            else
            {
                AudioController.I.CreateAudioArray(sequence, delay, gameSettings);
            }
            anotherTry = true;
            CancelInvoke(BlinkRMethodName);
            repeatText.gameObject.SetActive(false);
        }
        else
        {
            InvokeRepeating(BlinkRMethodName, 1, 1);
        }

        // The same ActiveCallbacks instance is cleared, seeded with Start and then shared with the
        // game.
        activeCallbacks.Reset();
        activeCallbacks.Add(CallbackAction.Start);

        game.Init(this, gameSettings, sequence, gameType, delay, repeat, oneString, dateStr, activeCallbacks, boardCtrl, repeatText, BlinkRMethodName, anotherTryPanel, answerInput, questSequence);

        // The handle lets OnSubmit stop the sequence early.
        readySteadyGoCrt = StartCoroutine(ReadySteadyGo());
    }

    private Coroutine readySteadyGoCrt;

    private bool gameActive;

    private void OnManualSubmit()
    {
        if (numpadInput.MyObject.activeSelf)
        {
            numpadInput.OnSubmit();
        }
    }

    private void BlinkR()
    {
        repeatText.gameObject.SetActive(!repeatText.gameObject.activeSelf);
    }

    private void OnStepGameEnding(TorleLix soroban, bool wasHint, int value)
    {

    }

    /// <summary>
    /// A connected non-olympic round first starts the device simulator. Every round then counts in,
    /// shows the terms, activates input and pauses the session timer.
    /// </summary>
    private IEnumerator ReadySteadyGo()
    {
        var isConnected = ESManager.I.IsSelectedConnected;
        var isOlympicGame = game?.GetType() == typeof(SorobanOlympicGame);
        if (isConnected && !isOlympicGame)
        {
            // Removing the handlers first keeps the += lines below from adding duplicate
            // subscriptions on repeated rounds.
            EsClear();
            var esManager = ESManager.I;
            esManager.OnDigitsChanged += OnDigitsChanged;
            esManager.OnLessonStateEnding += OnStepGameEnding;
            esManager.OnButtonPressed += OnButtonPressed;
            yield return StartCoroutine(TestGameHelper.StartAndWaitSimulator(sequence, eabacus: !mind, inline: inline, delay, true));
            var firstDelay = TestStepGameManager.GetLedFirstDelay();
            yield return new WaitForSeconds(firstDelay);
        }

        boardCtrl.numberText.gameObject.SetActive(true);
        boardCtrl.inputField.gameObject.SetActive(true);
        char[] glyphs = null;
        // glyphs[0] replaces '+' and glyphs[1] replaces '-' in every shown term; without
        // ShowGlyphs, glyphs stays null and no replacement runs.
        if (gameSettings.ShowGlyphs)
        {
            gameSettings.GenerateGlyphs(out glyphs);
            boardCtrl.SetNumberString("+ = " + glyphs[0] + "\n- = " + glyphs[1]);
        }

        // Connected: beep, 1 s, beep, 1 s, long device beep, 2 s. Otherwise: 0.5 s lead, beep, 1
        // s, beep, 1 s, long beep.
        if (isConnected)
        {
            AudioController.I.PlayShortBeep();
            yield return new WaitForSeconds(1f);
            AudioController.I.PlayShortBeep();
            yield return new WaitForSeconds(1f);
            AudioController.I.PlayLongBeepES();
            yield return new WaitForSeconds(2f);
        }
        else
        {
            yield return new WaitForSeconds(0.5f);
            AudioController.I.PlayShortBeep();
            yield return new WaitForSeconds(1f);
            AudioController.I.PlayShortBeep();
            yield return new WaitForSeconds(1f);
            AudioController.I.PlayLongBeep();
        }

        if (gameSettings.ShowGlyphs)
        {
            yield return new WaitForSeconds(2f);
        }
        else
        {
            yield return new WaitForSeconds(.5f);
        }


        Session.I.StartTimer();

        startTime = isOlympicGame ? Time.realtimeSinceStartup : Time.time;

        var inputActivated = false;

        var result = 0;

        gameActive = true;

        // Filled only on the inline connected path when mind is false.
        operations = new Api.Types.Operation[sequence.Length];

        if (inline)
        {
            // An olympic inline round activates input right away, so the call after the display is
            // skipped.
            inputActivated = game.GetType() == typeof(SorobanOlympicGame);

            if (inputActivated)
                ActivateInput();

            var sequenceStr = string.Empty;

            for (int i = 0; i < sequence.Length; i++)
            {
                // Non-negative terms get an explicit '+', e.g. {5, -3, 0} shows "+5 -3 +0".
                var opStr = (sequence[i] >= 0 ? "+" : string.Empty) + sequence[i].ToString();
                if (gameSettings.ShowGlyphs)
                {
                    opStr = opStr.Replace('+', glyphs[0]);
                    opStr = opStr.Replace('-', glyphs[1]);
                }

                sequenceStr += opStr + " ";
                result += sequence[i];
            }

            if (isConnected && !mind)
            {
                //timeout match
                TestStepGameManager.SetTimeoutMatch(ushort.MaxValue);
                yield return StartCoroutine(TestGameHelper.WaitStep(0));
            }

            sequenceStr = sequenceStr.Trim();
            boardCtrl.SetNumberString(sequenceStr);
            boardCtrl.ResetColor();
            AudioController.I.PlayShortBeep();

            // A quest uses its own total time; otherwise 4 terms at 1.5 s give 6 s.
            var currentDelay = gameSettings.IsQuestActive && questSequence != null
                ? questSequence.GetTotalTime()
                : sequence.Length * delay;

            totalDelay = currentDelay;
            if (isConnected)
            {
                if (!mind)
                {
                    var inlineResult = 0;
                    // This local shadows the startTime field, which keeps the round start.
                    var startTime = Time.realtimeSinceStartup;
                    for (int i = 0; i < sequence.Length; i++)
                    {
                        inlineResult += sequence[i];
                        // One budget covers all steps: after 6.2 s of a 6 s budget, the remaining
                        // steps are not waited for and WasHint is set.
                        var remainingDelay = currentDelay - (Time.realtimeSinceStartup - startTime);
                        if (remainingDelay > 0)
                        {
                            yield return StartCoroutine(TestGameHelper.WaitStep(i));
                            yield return StartCoroutine(TestGameHelper.WaitAnswer(inlineResult, remainingDelay, i == sequence.Length - 1, false, disableTimer: false));
                        }
                        else
                        {
                            TestStepGameManager.WasHint = true;
                        }

                        // Correctness is recorded for every step, including skipped ones.
                        operations[i] = new Api.Types.Operation { correct = TestStepGameManager.GetStep(i).correct };
                    }
                }
                else
                {
                    yield return StartCoroutine(WaitSimulator(result, currentDelay, 0));
                }
            }
            else
            {
                yield return new WaitForSeconds(currentDelay);
            }

            boardCtrl.SetNumberString("=");
        }
        else
        {
            for (int i = 0; i < sequence.Length; i++)
            {
                if (isConnected && !mind)
                {
                    //timeout match
                    if (i == sequence.Length - 1)
                    {
                        TestStepGameManager.SetTimeoutMatch(ushort.MaxValue);
                    }

                    yield return StartCoroutine(TestGameHelper.WaitStep(i));
                }
                // Subtracting 0.05 s offsets the 0.05 s pause at the loop end, e.g. delay 1 gives
                // 0.95 + 0.05.
                var currentDelay = delay - 0.05f;
                if (gameSettings.IsQuestActive)
                {
                    if (questSequence?.operations.Length > i)
                    {
                        currentDelay = questSequence.operations[i].GetSeconds() - 0.05f;
                    }
                }

                float needFirstDelay;

                // For the first term only, when the audio check requires it, the display time
                // comes from the first number's audio duration plus 0.05 s.
                if (i == 0 && AudioController.I.CheckNeedSound(sequence, gameSettings.OpnumStr.Length - 2, 0, null,
                        this.delay) && AudioController.I.GetTimeForFirstNumber(sequence[i],
                        out needFirstDelay, this.delay))
                {
                    currentDelay = needFirstDelay + 0.05f;
                }

                boardCtrl.ResetColor();
                result += sequence[i];

                var opStr = (sequence[i] >= 0 ? "+" : string.Empty) + sequence[i];

                if (gameSettings.ShowGlyphs)
                {
                    opStr = opStr.Replace('+', glyphs[0]);
                    opStr = opStr.Replace('-', glyphs[1]);
                }

                boardCtrl.SetNumberString(opStr);
                AudioController.I.PlaySequenceItem(i);

                if (isConnected)
                {
                    yield return StartCoroutine(WaitSimulator(result, currentDelay, i));
                }
                else
                {
                    yield return new WaitForSeconds(currentDelay);
                }

                // The fade time is 0 when connected and 0.1 s otherwise.
                boardCtrl.FadeColor(isConnected ? 0 : 0.1f);

                yield return new WaitForSeconds(0.05f);
            }
        }
        // Once the terms are done, input opens unless the inline olympic path already opened it. A
        // connected board shows the device's current value, otherwise "=".
        gameActive = false;
        if (!inputActivated)
            ActivateInput();

        if (isConnected)
        {
            boardCtrl.inputField.text = TestStepGameManager.CurrentValue.ToString();
        }
        else
        {
            boardCtrl.SetNumberString("=");
        }

        Session.I.PauseTimer();
    }

    /// <summary>
    /// Removing a delegate that was never added has no effect, so this can run whether or not the
    /// handlers are attached.
    /// </summary>
    private void EsClear()
    {
        var esManager = ESManager.I;
        esManager.OnDigitsChanged -= OnDigitsChanged;
        esManager.OnLessonStateEnding -= OnStepGameEnding;
        esManager.OnButtonPressed -= OnButtonPressed;
    }

    /// <summary>
    /// In mind mode the countdown pauses while the nullify window is open or the device value is
    /// nonzero. Time already spent is subtracted on pause, and the clock restarts on resume: with 3
    /// s and a pause after 1 s, 2 s remain after resuming. Otherwise TestGameHelper.WaitAnswer does
    /// the waiting, flagged for the last term.
    /// </summary>
    private IEnumerator WaitSimulator(int result, float customDelay, int i)
    {
        if (mind)
        {
            var startTime = Time.realtimeSinceStartup;
            var pauseTimer = false;
            // Inline rounds use the whole-round budget; others use the per-term field delay.
            var currentDelay = inline ? totalDelay : delay;

            yield return new WaitUntil(() =>
            {
                var isDone = UILessonPanel.I.CheckNulifyWindow() || TestStepGameManager.CurrentValue != 0;
                if (pauseTimer != isDone)
                {
                    pauseTimer = isDone;
                    if (pauseTimer)
                    {
                        currentDelay -= Time.realtimeSinceStartup - startTime;
                    }
                    else
                    {
                        startTime = Time.realtimeSinceStartup;
                    }
                    DebugEx.Log("_currentDelay: " + currentDelay);
                }
                return !pauseTimer && (Time.realtimeSinceStartup - startTime) >= currentDelay;
            });
        }
        else
        {
            yield return StartCoroutine(TestGameHelper.WaitAnswer(result, customDelay, i == sequence.Length - 1));
        }
    }

    /// <summary>
    /// A device button press acts as submit while the numpad is visible.
    /// </summary>
    private void OnButtonPressed(TorleLix soroban, int count)
    {
        if (numpadInput.MyObject.activeSelf)
        {
            numpadInput.OnSubmit();
        }
    }

    /// <summary>
    /// While the numpad is visible, device digits are mirrored into the board input. During an
    /// active mind round, a nonzero value opens the nullify window with text 0, and zero closes it
    /// if it is open.
    /// </summary>
    private void OnDigitsChanged(TorleLix soroban, int value)
    {
        if (numpadInput.MyObject.activeSelf)
        {
            boardCtrl.inputField.text = value.ToString();
            return;
        }

        if (mind && gameActive)
        {
            if (value != 0)
            {
                UILessonPanel.SetNullifyWindowText(0);
                TestGameHelper.NullifyWindowTurn(true);
            }
            else
            {
                if (UILessonPanel.I.CheckNulifyWindow())
                {
                    TestGameHelper.NullifyWindowTurn(false);
                }
            }
        }
    }

    /// <summary>
    /// The counter is visible only for SorobanOlympicGame.
    /// </summary>
    private void UpdateInGameCountText()
    {
        var isOlympic = typeof(SorobanOlympicGame) == game?.GetType();
        inGameCountBckg.SetActive(isOlympic);
        inGameCountText.text = isOlympic ? gameCount.ToString() : string.Empty;
    }

    /// <summary>
    /// Returns the stored array itself, so changes by the caller affect this panel.
    /// </summary>
    public int[] GetSeq()
    {
        return sequence;
    }

    /// <summary>
    /// Binds the numpad to the answer field with this panel as acceptor and gives it the expected
    /// sum. The text field is shown only for non-olympic games.
    /// </summary>
    private void ActivateInput()
    {
        var isOlympic = typeof(SorobanOlympicGame) == game?.GetType();
        boardCtrl.ResetColor();
        backgroundImage.enabled = true;
        numpadInput.Init(answerInput, this);
        answerInput.gameObject.SetActive(!isOlympic);
        answerInput.ActivateInputField();
        numpadInput.SetCorrectAnswer(nextCorrectAnswer);
    }
}
