/*
 * Runs one timed arithmetic example on screen and, when TorleLix devices are connected to the
 * lesson, keeps it in step with them. InitGame stores the game and command, prepares the pairs for
 * multiplication games and starts the Show coroutine. Show plays a countdown on the indicators,
 * then shows each operation while adding up _result, and finally opens the answer screen or the
 * tournament screen. OnSubmit or OnCancelGame checks or ends the example, and ShowNext then either
 * runs the next multiplication pair or hands over to ShowStat, which builds one stat row per
 * student. The shared state that links these steps is the multOperations list, activeGame, and the
 * isTaskGame and isTestClassGame flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MelraRa;
using MelraRa.TestGame;
using MelraRa.Utils;
using TeacherPro.Lessons;
using TeacherPro.Panels;
using Api;
using Api.Types;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace TeacherPro
{
    public class GamePanel : Panel
    {
        public GameObject[] indicators;
        public GameObject indicatorsScreen;
        public GameObject gameScreen;
        
        public GameObject firstScr;
        public GameObject secondScr;
        public GameObject thirdScr;
        
        public GameObject thirdScrNextText;
        public GameObject thirdScrShowStatText;
        
        public TextMeshProUGUI displayText;

        /// <summary>
        /// Has an alpha of 0, so typed text is see-through until OnSubmit sets it to opaque green
        /// or red.
        /// </summary>
        public Color _defaultResultColor = new Color32(50, 50, 50, 0);

        /// <summary>
        /// One wait in seconds for each countdown indicator in ordinary games, so indicators must
        /// have no more than three entries.
        /// </summary>
        private readonly float[] _indicatorIntervals = {1f, 1f, 1f};
        /// <summary>
        /// Task games hold the last indicator for 2 s, so their countdown takes 4 s instead of 3 s.
        /// </summary>
        private readonly float[] _taskIndicatorIntervals = {1f, 1f, 2f};
        /// <summary>
        /// Given in milliseconds and divided by 1000 when waited on, giving a 1 s pause; InitGame
        /// also adds it to the 4000 in startDelay, giving 5000.
        /// </summary>
        private float correctStartTime => 1000;

        public Lean.Gui.LeanButton manualResultButton;
        public Lean.Gui.LeanButton checkButton;
        public Lean.Gui.LeanButton nextButton;
        
        public TMP_InputField resultInputField;
        public TextMeshProUGUI hintText;

        public Sprite abacusSprite;
        public Sprite brainSprite;
        public Image modeImage;

        public TaskGame currentGame;
        private GenSeqCustomCmdMult currentCmd;

        private int _result;
        private float startTime;
        private Coroutine showCoroutine;
        /// <summary>
        /// A multiplication game with speed 0 does not advance by time, so the answer screen is
        /// opened by hand through CheckResult.
        /// </summary>
        private bool IsManualMode => currentGame.gameType == GameType.Mult && currentGame.speed == 0;
        private bool Inline => currentGame.inString;
        private bool InMind => currentGame.inMind;
        private bool isTaskGame;
        private bool isTestClassGame;

        private GameSettingsPanel gameSettings;
        private bool activeGame;
        
        /// <summary>
        /// Stays true while multiplication pairs remain unshown; ShowNext uses it to choose between
        /// another pair and the stats.
        /// </summary>
        private bool IsMultGameActive => currentGame.gameType == GameType.Mult && multOperations.Count > 0;

        /// <summary>
        /// For later tournament examples and later multiplication pairs, isFirst is false, which
        /// skips the 3D show, the hint setup, the device start and the indicator countdown.
        /// </summary>
        public IEnumerator Show(bool isFirst = true)
        {
            startExampleTime = Time.realtimeSinceStartup;
            ShowScreen(0);
            ShowSeq(false);

            if (isFirst)
            {
                Singleton<QuavivexAnimationHelper>.I.Show3D();
                hintText.gameObject.SetActive(false);
            }
            else
            {
                SetIndicators(false);
            }

            SceneCamera.Instance.SetSmoothCameraPlace(SceneCameraPlace.GameActionCloseView);
            SetDisplayString(string.Empty);
            Singleton<QuavivexAnimationHelper>.I.ResetColor();

            foreach (var indicator in indicators)
            {
                indicator.SetActive(false);
            }

            // A task game needs both a task-type setting and a connected device; with a device but
            // no task type, the example runs as a test class game instead.
            isTaskGame = AppSettings.IsTaskGame(currentGame.gameType, InMind) &&
                         Singleton<LessonManager>.I.AnyTorleLixConnected();
            isTestClassGame = !isTaskGame && Singleton<LessonManager>.I.AnyTorleLixConnected();

            
            // Waits for the test helper to report ready before anything is generated, but only
            // when some device in the class is selected.
            if (isTestClassGame && TestGame.TestTaskHelper.CheckAnySelectedInClass())
            {
                "TestTaskHelper.WaitReady()".AddColorTag(Colors.Orange).Log();
                yield return TestGame.TestTaskHelper.WaitReady();
            }
            
            
            // Non-multiplication games ask the settings panel to generate the sequence, 1 s later
            // for task games and at once otherwise, then pause 1 s unless a test class game is
            // running; multiplication games already hold their pairs from InitGame.
            if (currentGame?.gameType != GameType.Mult)
            {
                var newTimeInterval = isTaskGame ? 1f : 0f;
                ApiHelper.Invoke(() => GenerateSequanceCustom(), newTimeInterval);
                if (!isTestClassGame)
                {
                    $"Wait {correctStartTime / 1000} sec.".Log();
                    yield return new WaitForSeconds(correctStartTime / 1000);
                }
            }
            else
            {
                currentMultOperations = multOperations.Take(2).ToArray();
            }

            if (isTestClassGame)
            {
                // Sends the task to the devices, then waits the delay derived from the game's
                // start time, with 4 s passed as the second argument.
                Singleton<LessonManager>.I.SendEATask(currentGame);
                var delay = TestStepGameManager.GetLedFirstDelay(currentGame.options.startTime, 4f);
                yield return new WaitForSeconds(delay);
            }
            
            
            var currentSeq = Singleton<LessonManager>.I.GetCurrentSeq();
            var operations = currentSeq.operations;
            int operationsCount;
            
            // An inline in-mind example is shown as a single line, so it counts as one step
            // whatever its operation count.
            if (currentGame.gameType != GameType.Mult)
                operationsCount = (Inline && InMind) ? 1 : operations.Length;
            else
            {
                operationsCount = currentSeq.operations.Length;
            }

            if (isFirst)
            {
                // Multiplication sequences store each example as two operands, so 6 operations
                // give a total of 3 in the hint.
                UpdateHint(0, currentGame.gameType == GameType.Mult ? operationsCount / 2 : operationsCount, 
                    currentGame.timeoutHint, currentGame.speed); 
            }

            var macs = Singleton<LessonManager>.I.GetMacs();
            int nextMultStep = 0;

            // Task games start the device games only on the first pass. A later multiplication
            // pass instead turns off hints and waits for the device step that matches the pair
            // about to be shown.
            if (isTaskGame)
            {
                if (isFirst)
                {
                    int[] results;
                    if (currentGame.gameType == GameType.Mult)
                    {
                        results = currentSeq.GetMultResults();
                    }
                    else if (InMind)
                    {
                        results = new[] {currentSeq.GetResult()};
                    }
                    else
                    {
                        results = operations.Select(x => x.GetNumber()).ToArray();
                    }

                    // Devices wait for result hints on the abacus and in multiplication; inline
                    // abacus examples also wait on the socket and run the test.
                    var waitForResultHints = !InMind || currentGame.gameType == GameType.Mult;
                    var waitWS = Inline && !InMind;
                    var needTest = waitWS;

                    $"StartOtherGames".Log();

                    yield return TestGameHelper.StartOtherGames(macs /*our mac*/, results /*right answers*/,
                        waitForResultHints /*need wait result hint*/,
                        currentGame.speed / 1000f /*delay time for ledOff hints (speed)*/,
                        false /*need wait finish in StartOtherGame*/,
                        null /*timeOut for finish StartOtherGame*/,
                        needTest,
                        currentGame.gameType == GameType.Mult,
                        waitWS, currentSeq);
                }
                else if (IsMultGameActive)
                {
                    // This is currentMultIndex read before the pair is taken. With 3 pairs and 4
                    // operations left, it gives 3 - 2 = 1, the second step.
                    nextMultStep = _multActions - multOperations.Count / 2;
                    TestStepGameManager.DisableHints();
                    yield return TestGameHelper.WaitSteps(nextMultStep);
                }
            }

            if (isFirst)
            {
                // Shows each indicator in turn and hides the previous one, beeping each time.
                // activeGame turns on after the first wait, so digit changes start to count during
                // the countdown.
                for (int i = 0; i < indicators.Length; i++)
                {
                    if (i > 0) indicators[i - 1].SetActive(false);
                    indicators[i].SetActive(true);
                    Singleton<AudioController>.I.PlayShortBeep();
                    
                    var wait = (isTaskGame ? _taskIndicatorIntervals : _indicatorIntervals)[i];
                    yield return new WaitForSeconds(wait);

                    activeGame = true;
                }

                $"TimeFromStart: {Time.realtimeSinceStartup - startExampleTime}".Log();
            }
            
            // Refreshes the socket command with the remaining operations and sends it before the
            // pair is shown, then pauses 1 s.
            if (currentGame?.gameType == GameType.Mult)
            {
                currentCmd.Update(multOperations);
                
                SequenceCmd();
                yield return new WaitForSeconds(correctStartTime / 1000);
            }
                
            // Ordinary games get one more 1 s pause before the sequence screen appears; task games
            // are already paced by the devices.
            if (!isTaskGame)
            {
                yield return new WaitForSeconds(_indicatorIntervals[0]);
            }

            ShowSeq(true);

            // Reset here because the non-multiplication loop below adds to it; multiplication
            // overwrites it with the last stored product.
            _result = 0;

            Singleton<AudioController>.I.CreateAudioArray(operations, false, true);
            
            $"TimeFromStart: {Time.realtimeSinceStartup - startExampleTime}".Log();

            // Each pass shows only the next pair, as "a×b", and removes it from multOperations, so
            // the loop runs once. The shrinking list is what moves currentMultIndex forward.
            if (currentGame.gameType == GameType.Mult)
            {
                _result = currentSeq.GetLastMultResult();
                
                var seconds = currentGame.speed / 1000f;
                operationsCount = 2;
                operations = multOperations.Take(2).ToArray();
                multOperations = multOperations.Skip(2).ToList();
                
                TestGameHelper.SetStartTimes(nextMultStep);
                for (int i = 0; i < operationsCount; i += 2)
                {
                    string operation = $"{operations[i].GetNumber()}×{operations[i+1].GetNumber()}";
                    operation.AddColorTag(Colors.DarkGreen, true).Log();
                    SetDisplayString(operation);
                    UpdateHint(currentMultIndex, _multActions, currentGame.timeoutHint, currentGame.speed);
                    Singleton<AudioController>.I.PlayShortBeep();
                    yield return new WaitForSeconds(seconds);

                    // Blanks the display for the hint timeout, given in milliseconds, between
                    // pairs except in manual mode; 1500 gives a 1.5 s gap.
                    if (currentGame.timeoutHint > 0 && !IsManualMode)
                    {
                        SetDisplayString(string.Empty);
                        yield return new WaitForSeconds(currentGame.timeoutHint / 1000f);
                    }
                }
            }
            else if(isTaskGame && !InMind && Inline)
            {
                yield return TestGameHelper.WaitSteps(0);
                SetDisplayString(currentSeq.GetLine());
                UpdateHint(1, operationsCount, 
                    currentGame.timeoutHint, currentGame.speed);
                yield return new WaitUntil(() => TestStepGameManager.GetSelectedTestGames().TrueForAll(x => x.isFinish));
            }
            else
            {
                // Shows one operation per step and waits for it; inline in-mind examples wait the
                // sequence's total time instead of per-operation seconds.
                for (int i = 0; i < operationsCount; i++)
                {
                    var seconds = Inline && InMind ? currentSeq.GetTotalTime() : operations[i].GetSeconds();
                    // In task games each step first waits for the devices to reach it and stamps
                    // its start time with hints off; in-mind games sync only on the first step.
                    if (isTaskGame)
                    {
                        var step = i;
                        if (!InMind || i == 0)
                        {
                            yield return TestGameHelper.WaitSteps(step);
                            TestGameHelper.SetStartTimes(i);
                            TestGameHelper.SetAllowHints(false);
                        }
                    }
                    
                    var operation = Inline ? currentSeq.GetLine() : operations[i].operation;
                    UpdateHint(i + 1, operationsCount, 
                        currentGame.timeoutHint, currentGame.speed);
                    SetDisplayString(operation);
                    // Adds each operation's number, so steps of 5, -2 and 7 leave _result at 10;
                    // inline in-mind adds the whole sequence's result once.
                    _result = _result + (Inline && InMind ? currentSeq.GetResult() : operations[i].GetNumber());

                    if (!Inline)
                    {
                        Singleton<AudioController>.I.PlaySequenceItem(i);
                    }

                    yield return new WaitForSeconds(seconds);

                    // On the abacus, hints are allowed again after each operation, and the next
                    // step waits until every device reports that its hint is shown.
                    if (isTaskGame && !InMind)
                    {
                        TestGameHelper.SetAllowHints(true);
                        TestStepGameManager.ShowHints();
                        yield return new WaitUntil(() =>
                            TestStepGameManager.CheckStatesAll(MelraRa.WebSocketHelper.TestStepState.HintShow));
                    }

                    // Blanks the display between separate operations; inline examples keep their
                    // single line.
                    if (currentGame.timeoutHint > 0 && !Inline)
                    {
                        SetDisplayString(string.Empty);
                        yield return new WaitForSeconds(currentGame.timeoutHint / 1000f);
                    }
                }
            }

            var now = ESUtils.GetNowUnixTime();

            // After the sequence, in-mind task games without a line and outside multiplication
            // wait for device step 1 before hints are allowed. Abacus task games record their
            // stats here unless they are in manual mode.
            if (isTaskGame)
            {
                if (InMind)
                {
                    if (!Inline && currentGame?.gameType != GameType.Mult)
                    {
                        yield return TestGameHelper.WaitSteps(1);
                    }

                    TestGameHelper.SetAllowHints(true);
                }
                else
                {
                    if (!IsManualMode)
                    {
                        Singleton<LessonManager>.I.UpdateStatFromTaskGame(currentMultIndex - 1);
                    }
                }
            }

            activeGame = false;

            // In tournament mode screen 2 appears, with the show-stats label on the last example
            // and the next label otherwise. Manual mode stays on screen 0 until CheckResult is
            // called.
            if (gameSettings.isTournamentMode)
            {
                ShowScreen(2);
                if (gameSettings.currentExampleIndex == gameSettings.totalExamples)
                {
                    thirdScrNextText.SetActive(false);
                    thirdScrShowStatText.SetActive(true);
                }
                else
                {
                    thirdScrNextText.SetActive(true);
                    thirdScrShowStatText.SetActive(false);
                }
            }
            else
            {
                if (!IsManualMode)
                {
                    // The "=" prompt is shown only when no multiplication pairs remain, so
                    // intermediate pairs go to the answer screen without it.
                    if (!IsMultGameActive)
                    {
                        SetDisplayString("=");
                    }

                    ShowScreen(1);
                }
            }
        }

        private void SequenceCmd()
        {
            UtilsApi.wsApi.SequenceCmd(currentCmd);
        }
        
        private static void GenerateSequanceCustom()
        {
            Singleton<TProUIManager>.I.GetPanel<GameSettingsPanel>().StartWSSeq();
        }

        /// <summary>
        /// Call LessonManager.InitTaskGame before reading the current sequence, since the pairs are
        /// copied from it; _multActions keeps the pair count, e.g. 6 operations give 3.
        /// </summary>
        public void InitGame(TaskGame game, GenSeqCustomCmdMult wsCmd)
        {
            gameSettings = Singleton<TProUIManager>.I.GetPanel<GameSettingsPanel>();
            
            Singleton<LessonManager>.I.InitTaskGame(game);
            if (game.gameType == GameType.Mult)
            {
                multOperations =
                    new List<Operation>(Singleton<LessonManager>.I.GetCurrentSeq().operations);
                _multActions = multOperations.Count / 2;
            }
            else
            {
                multOperations = new List<Operation>();
                _multActions = 0;
            }

            currentGame = game;
            currentCmd = wsCmd;

            modeImage.sprite = game.inMind ? brainSprite : abacusSprite;
            startTime = Time.realtimeSinceStartup;
            // Gives the devices a start delay of 4000 plus correctStartTime, which is 5000.
            currentGame.startDelay = (ulong) (4000f + correctStartTime);
            Singleton<TProUIManager>.I.GetPanel<StatGamePanel>().SetGame(game);
            Singleton<TProUIManager>.I.GetPanel<StatGamePanel>().IsEndLesson = false;
            
            $"Start lesson time: {startTime}".Log();

            activeGame = false;
            var firstTry = true;
            // Only the first tournament example runs the full first-time intro in Show.
            if (gameSettings.isTournamentMode && gameSettings.currentExampleIndex > 1)
            {
                firstTry = false;
            }
            
            StartExample(firstTry);
        }

        /// <summary>
        /// Stops any running Show first, so only one sequence drives the display and devices at a
        /// time.
        /// </summary>
        private void StartExample(bool isFirst = true)
        {
            if(showCoroutine != null)
                StopCoroutine(showCoroutine);
            
            showCoroutine = StartCoroutine(Show(isFirst));
        }

        /// <summary>
        /// Cancelling while the answer screen is open counts as a submit. Otherwise it ends the
        /// device games, cancels the example and goes straight to the stats.
        /// </summary>
        public void OnCancelGame()
        {
            "OnCancelGame".Log();

            if (secondScr.activeSelf)
            {
                OnSubmit();
                return;
            }

            if (isTaskGame) 
                TestStepGameManager.EndGames();
            
            if (isTestClassGame)
            {
                // Time since the example began is compared with 5.5 s minus itself. At 1 s
                // elapsed, stopping is delayed 4.5 s, which lands 5.5 s after the start. Past 2.75
                // s, it stops at once.
                var delay = Time.realtimeSinceStartup - startExampleTime;
                var timeout = (5.5f - delay);
                
                if (delay > timeout)
                {
                    "Stop EATask".Log();
                    Singleton<LessonManager>.I.StopEATask();
                }
                else 
                    ApiHelper.Invoke(() =>
                    {
                        $"Stop EATask after timeout: {timeout}".Log();
                        Singleton<LessonManager>.I.StopEATask();
                    }, timeout);
            }

            UtilsApi.wsApi.SendReplayReady();
            
            Singleton<LessonManager>.I.CancelExample();
            activeGame = false;

            if(showCoroutine != null)
                StopCoroutine(showCoroutine);

            if (gameSettings.isTournamentMode)
            {
                // Setting the index to the last example makes ShowStat close the tournament
                // instead of starting another example.
                gameSettings.currentExampleIndex = gameSettings.totalExamples;
            }

            ShowStat();
        }

        /// <summary>
        /// Screen 0 shows the sequence, 1 takes the answer and 2 is the tournament screen. Each
        /// call clears the input, resets its colour and brings back the check and next buttons.
        /// </summary>
        public void ShowScreen(int index)
        {
            manualResultButton.gameObject.SetActive(IsManualMode);
            SetResultColor(_defaultResultColor);
            resultInputField.text = string.Empty;
            checkButton.gameObject.SetActive(true);
            nextButton.gameObject.SetActive(true);

            firstScr.SetActive(index == 0);
            secondScr.SetActive(index == 1);
            thirdScr.SetActive(index == 2);
            
            resultInputField.ActivateInputField();
        }

        public void CheckResult()
        {
            ShowScreen(1);
            manualResultButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// The indicator countdown and the game screen are shown alternately, never together.
        /// </summary>
        private void ShowSeq(bool value)
        {
            SetIndicators(!value);
            gameScreen.SetActive(value);
        }

        private void SetIndicators(bool value)
        {
            indicatorsScreen.SetActive(value);
        }

        /// <summary>
        /// Keeps the on-screen text and the 3D number display in sync.
        /// </summary>
        private void SetDisplayString(string text)
        {
            displayText.text = text;
            Singleton<QuavivexAnimationHelper>.I.SetNumberString(text);
        }

        private void Start()
        {
            checkButton.OnClick.AddListener(OnSubmit);
            nextButton.OnClick.AddListener(NextExample);
            
            Singleton<ESManager>.I.OnDigitsChanged += OnDigitsChanged;
        }

        /// <summary>
        /// Unsubscribes only when the check on the ESManager singleton passes.
        /// </summary>
        private void OnDestroy()
        {
            if (Singleton<ESManager>.CheckInstance(true))
                Singleton<ESManager>.I.OnDigitsChanged -= OnDigitsChanged;
        }

        /// <summary>
        /// During an active in-mind example, outside multiplication, the first nonzero digit change
        /// on a lesson device gets one hint, number 0; wasHint stops it from repeating on that
        /// device.
        /// </summary>
        private void OnDigitsChanged(TorleLix soroban, int digits)
        {
            if (Singleton<LessonManager>.I.InLesson(soroban) && activeGame)
            {
                if (currentGame?.inMind == true 
                    && currentGame.gameType != GameType.Mult
                    && digits != 0 
                    && !soroban.testStepGame.wasHint)
                {
                    Utils.DebugEx.LogError("Torlelix " + soroban.MAC + " changed");
                    soroban.testStepGame.wasHint = true;
                    soroban.testStepGame.ShowNumberHint(0);
                }
            }
        }

        /// <summary>
        /// Input that does not parse is written back as "0", and result is then 0, so it is checked
        /// as a zero answer.
        /// </summary>
        private void OnSubmit()
        {
            "OnSubmit".Log();
            var text = resultInputField.text;
            if (!Int32.TryParse(text, out var result))
            {
                resultInputField.text = "0";
            }

            // For non-multiplication games, multOperations is empty and _multActions is 0, so the
            // index passed is -1.
            bool good = Singleton<LessonManager>.I.CheckResult(result, currentMultIndex - 1);
            
            // Task games send the correct answer to the devices as a hint. In-mind and manual
            // games record their stats here, and every selected device's step timings are logged.
            if (isTaskGame)
            {
                TestStepGameManager.ShowNumberHints((uint) CurrentResult);
                if (InMind || IsManualMode)
                {
                    Singleton<LessonManager>.I.UpdateStatFromTaskGame(currentMultIndex - 1);
                }

                foreach (var sorobanGame in TestStepGameManager.GetSelectedTestGames())
                {
                    var sb = new System.Text.StringBuilder();
                    var mac = sorobanGame.soroban.MAC;
                    var correctTime = sorobanGame.GetSteps()?.Sum(x => x.correctTime);
                    var pureCorrectTime = sorobanGame.GetSteps()?.Sum(x => x.GetCorrectTime());
                    var steps = sorobanGame.GetSteps()?.Select(x => x.GetCorrectTime().ToString()).Aggregate((s1, s2) => s1 + "; " + s2);
                    sb
                        .AppendLine($"OnSubmit_{mac}")
                        .AppendLine("  testStepGame:")
                        .Append("    userInputTimer: ")
                        .AppendLine(sorobanGame.userInputTimer.ToString())
                        .Append("    userInputTime: ")
                        .AppendLine(sorobanGame.userInputTime.ToString())
                        .Append("    correctTime: ")
                        .AppendLine(correctTime.ToString())
                        .Append("    GetCorrectTime: ")
                        .AppendLine(pureCorrectTime.ToString())
                        .Append("    times: ")
                        .AppendLine(steps);
                    sb.ToString().Log();
                }
            }

            // After checking, the field shows the correct answer rather than the typed one,
            // coloured green or red by whether the typed answer was right.
            SetResultColor(good ? Color.green : Color.red);
            resultInputField.text = CurrentResult.ToString();
            checkButton.gameObject.SetActive(false);
            
            if (Session.ShowAnimation)
                Singleton<QuavivexAnimationHelper>.I.PlayAnimation(result, good);

            // Makes ShowNext hide the manual button again after ShowScreen(0) has re-enabled it.
            hideManualResultButtonOnNextScreen = true;
            StartCoroutine(ShowNext());
        }

        [NonSerialized]
        internal List<Operation> multOperations;
        private int _multActions;
        /// <summary>
        /// Counts pairs already shown. With 3 pairs and 2 operations left it is 3 - 1 = 2, and
        /// callers subtract 1 to get a zero-based index.
        /// </summary>
        private int currentMultIndex => _multActions - multOperations.Count / 2;
        /// <summary>
        /// Multiplication asks for the result of the pair just shown; other games take the single
        /// current result.
        /// </summary>
        private int CurrentResult => (currentGame.gameType == GameType.Mult) ? Singleton<LessonManager>.I.GetCurrentResult(currentMultIndex - 1) : Singleton<LessonManager>.I.GetCurrentResult();
        public Operation[] currentMultOperations;

        /// <summary>
        /// Hides the next button at once, so repeated clicks do not start more ShowNext coroutines.
        /// </summary>
        private void NextExample()
        {
            nextButton.gameObject.SetActive(false);

            if (InMind || IsManualMode)
            {
                Singleton<LessonManager>.I.UpdateStatFromTaskGame(currentMultIndex - 1);
            }

            "NextExample".Log();
            StartCoroutine(ShowNext());
        }

        private void SetResultColor(Color color)
        {
            resultInputField.textComponent.color = color;
        }

        /// <summary>
        /// Times arrive in milliseconds and are shown in seconds with one decimal, so 1500 reads as
        /// 1.5.
        /// </summary>
        private void UpdateHint(int current, int all, float timeHint, float timeCheck)
        {
            hintText.gameObject.SetActive(true);
            hintText.text = string.Format(
                                "{0}: {1} / {2}. ", Session.GetLanguageString("CurrentOperation"), current, all) +
                            string.Format("{0}: {1:F1}. ", Session.GetLanguageString("HintText"), timeHint / 1000) +
                            string.Format("{0}: {1:F1}.", Session.GetLanguageString("CheckText"), timeCheck / 1000);
        }

        /// <summary>
        /// Waits 1 s, then ends the device games unless more multiplication pairs remain. It also
        /// waits for the camera and the animation queue to finish before the next pair or the
        /// stats.
        /// </summary>
        private IEnumerator ShowNext()
        {
            ShowScreen(0);
            if (hideManualResultButtonOnNextScreen)
            {
                manualResultButton.gameObject.SetActive(false);
                hideManualResultButtonOnNextScreen = false;
            }

            yield return new WaitForSeconds(1);
            
            if (!IsMultGameActive) 
                TestStepGameManager.EndGames();

            yield return new WaitWhile(()=> SceneCamera.Instance.IsMoving || 
                                            Singleton<SorobanAnimator>.I.PlayingQueue);

            if (IsMultGameActive)
            {
                "Next example".Log();
                StartExample(false);
            }
            else
            {
                ShowStat();
            }
        }

        private bool hideManualResultButtonOnNextScreen;

        private float startExampleTime;
        
        /// <summary>
        /// Builds one row per student, taking the merged stat matching the user id or an empty,
        /// incorrect placeholder, so students with no result still appear.
        /// </summary>
        private void ShowStat()
        {
            var students = Singleton<LessonManager>.I.GetStudents();
            var stat = Singleton<LessonManager>.I.GetMergedStatForExample();
            
            var statList = stat.ToList();

            var newStat = new List<ResultStore>();

            foreach (var student in students)
            {
                var existing = statList.FirstOrDefault(s => s.user_id == student.UserId);
                
                if (existing != null)
                {
                    newStat.Add(existing);
                    continue;
                }
                
                newStat.Add(new ResultStore
                {
                    student = student,
                    isCorrect = false,
                    mistakes = 0,
                    speed = 0f,
                    type = StatType.Empty
                });
            }

            if (gameSettings.isTournamentMode)
            {
                gameSettings.tournamentStats.Add(newStat);
            }

            // Tournaments store every example's rows and continue until the last one. After that,
            // the settings and stat panels open and the index goes back to 1 for the next run.
            if (gameSettings.isTournamentMode && gameSettings.currentExampleIndex < gameSettings.totalExamples)
            {
                gameSettings.StartNextExample();
            }
            else
            {
                Singleton<QuavivexAnimationHelper>.I.ShowUI();
                Singleton<TProUIManager>.I.OpenPanel<GameSettingsPanel>(true);
                secondScr.SetActive(false);
                thirdScr.SetActive(false);
                Singleton<TProUIManager>.I.OpenPanel<StatGamePanel>(true).Init(false, gameSettings.isTournamentMode);

                gameSettings.currentExampleIndex = 1;
            }
        }

        /// <summary>
        /// Return and keypad Enter submit only while the answer screen is open.
        /// </summary>
        private void Update()
        {
            if (secondScr.activeSelf)
            {
                if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
                {
                    OnSubmit();
                }
            }
        }

        /// <summary>
        /// Clearing activeGame stops OnDigitsChanged from acting while the panel is disabled.
        /// </summary>
        private void OnDisable()
        {
            activeGame = false;
        }
    }
}
