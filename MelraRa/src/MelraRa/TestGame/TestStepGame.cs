/*
 * Runs a step-by-step test game on one TorleLix device held in soroban. It queues step and mode
 * commands, sends them as test-step requests, and copies the device's reported status back into
 * per-step timing and correctness data. ESManager events feed OnStatusStep, OnDigitsChanged,
 * OnTestStateChanged and OnTestFlagChanged, and each handler drops events whose MAC is not this
 * soroban's. OnStatusStep re-raises OnTestStateChanged, so a state change is handled in two
 * passes. UpdateTimer, called by the owner with a frame delta, turns elapsed real time into hints
 * and, in auto mode, into step advances. StartGame must come first, and DeInit detaches the
 * handlers.
 */
using System.Collections;
using System.Collections.Generic;
using Api;
using Api.Types;
using MelraRa.Utils;
using MelraRa.WebSocketHelper;
using MelraRa.WebSocketHelper.Types;
using JetBrains.Annotations;
using Newtonsoft.Json;
using School;
using UnityEngine;
using Tymski;
using Utils;
using Debug = UnityEngine.Debug;

namespace MelraRa.TestGame
{
    public class TestStepGame
    {
        /// <summary>
        /// Зарезервированный шаг
        /// </summary>
        private const int ReservedStep = 197;

        /// <summary>
        /// Шаг завершения игры
        /// </summary>
        private const int EndGameStepIndex = 198;

        /// <summary>
        /// Шаг показа подсказки
        /// </summary>
        private const int HintShowStepIndex = 199;

        /// <summary>
        /// Жёсткий потолок ожидания перехода устройства в GM_WAIT (realtime Unity).
        /// Отсчёт начинается заново при каждом переподключении сокета.
        /// После него заблокированный сорабан освобождается.
        /// </summary>
        private const float StartWaitTimeoutSec = 90f;

        public readonly TorleLix soroban;
        /// <summary> Текущий шаг игры</summary>
        public int CurrentStep { get; protected set; }
        public int CurrentValue => soroban.digits;
        /// <summary>
        /// Last state reported by the device. It stays null until the first status arrives, and
        /// UpdateTimer does nothing while it is null.
        /// </summary>
        private TestStepState? _testStepState;
        /// <summary>
        /// _prevStateTime and _prevStepState record the previous state change, so
        /// OnTestStateChanged can add the time spent in WaitUserInput to userInputTime.
        /// </summary>
        private float _prevStateTime;
        private TestStepState? _prevStepState;
        public bool isFinish;
        /// <summary>
        /// userInputTimer sums frame deltas in UpdateTimer while the game waits for input, and
        /// userInputTime sums real time between state changes. StartGameAndWait resets both.
        /// </summary>
        public float userInputTimer { get; protected set; }
        public float userInputTime { get; protected set; }
        /// <summary>
        /// A copy of the list passed to StartGame. The GameStep objects in it are shared with the
        /// caller, and this class changes their fields.
        /// </summary>
        private List<GameStep> _steps;
        private bool _showHints;
        private bool _inline;

        /// <summary>
        /// Хеш теста
        /// </summary>
        public uint hash;
        public bool autoGame;
        private GameSequence gameSeq;

        public bool GameStepActive => soroban.gameStepActive;

        /// <summary>
        /// Sent with every step request: 10 when hints are shown, otherwise
        /// AppSettings.maxTestStepTimeout, and ushort.MaxValue after DisableCorrectHints.
        /// </summary>
        public ushort timeOutMatch;

        public TestMode testMode;

        [CanBeNull]
        private GameStep _currentGameStep;

        private EStatus _lastStatus;
        public bool wasHint;

        public TestFlags? testFlags;
        /// <summary>
        /// Used only to detect and log changes in the device's matchTime.
        /// </summary>
        private ulong lastMatchTime;
        internal bool allowHints;
        /// <summary>
        /// Starts as true, so UpdateTimer does nothing until StartTimer is called.
        /// </summary>
        private bool _pause = true;


        public bool GameStopped => _testStepState is TestStepState.WaitStartTime or TestStepState.Stop or TestStepState.End;
        /// <summary>
        /// False when there are no steps or when the current step is outside the list, as with 197
        /// to 199.
        /// </summary>
        public bool IsLastStep => _steps?.Count > 0 ? _currentGameStep?.isLastStep == true : false;

        public TestStepGame(TorleLix soroban)
        {
            this.soroban = soroban;
            Init();
        }

        /// <summary>
        /// The handlers attach to the shared ESManager singleton and receive events for every
        /// device. DeInit must be called to remove them.
        /// </summary>
        private void Init()
        {
            Singleton<ESManager>.I.OnStatusStep += OnStatusStep;
            Singleton<ESManager>.I.OnDigitsChanged += OnDigitsChanged;
            Singleton<ESManager>.I.OnTestStateChanged += OnTestStateChanged;
            Singleton<ESManager>.I.OnTestFlagChanged += OnTestFlagChanged;
        }
        
        public void DeInit()
        {
            Singleton<ESManager>.I.OnStatusStep -= OnStatusStep;
            Singleton<ESManager>.I.OnDigitsChanged -= OnDigitsChanged;
            Singleton<ESManager>.I.OnTestStateChanged -= OnTestStateChanged;
            Singleton<ESManager>.I.OnTestFlagChanged -= OnTestFlagChanged;
        }

        /// <param name="steps">Шаги</param>
        /// <param name="hash">хеш тестов</param>
        /// <param name="startAndPause">Старт и пауза</param>
        /// <param name="showHints">Показывать подсказки</param>
        public void StartGame(List<GameStep> steps, uint? hash = null, bool startAndPause = true,
            bool showHints = true, bool inline = false, bool autoGame = false,
            GameSequence gameSeq = null)
        {
            // The time correction is applied to the caller's steps before the coroutine runs, so
            // it stays even if the start is aborted. _ledStartTime is cleared so that
            // CheckReadyState waits for a new start time.
            wasHint = false;
            UpdateTime(steps);
            _ledStartTime = 0;
            ApiHelper.StartCoroutine(StartGameAndWait(steps, hash, startAndPause, showHints, inline, autoGame, gameSeq));
        }

        /// <summary>
        /// Stamps lastCorrectTime with the current Unix time when the target equals the
        /// ESUtils.GetWithoutHigh result for the dial value, and resets it to 0 otherwise. The
        /// field therefore reflects the latest dial change, and correct must not be null.
        /// </summary>
        private void CheckCorrect(uint? correct)
        {
            DebugEx.Log($"_currentGameStep: {_currentGameStep != null}");
            
            if (_currentGameStep == null) return;

            var numberWithoutHigh = ESUtils.GetWithoutHigh(correct.Value, (uint)CurrentValue);
            DebugEx.Log($"startStepTime: {_currentGameStep.startStepTime}");
            DebugEx.Log($"numberWithoutHigh: {numberWithoutHigh}");
            DebugEx.Log($"correct: {correct.Value}");
            DebugEx.Log($"CurrentValue: {(uint)CurrentValue}");
            if (numberWithoutHigh == correct)
            {
                _currentGameStep.lastCorrectTime = ESUtils.GetNowUnixTime();
                DebugEx.Log($"lastCorrectTime: {_currentGameStep.lastCorrectTime}");
            }
            else
            {
                _currentGameStep.lastCorrectTime = 0;
            }
        }

        /// <summary>
        /// Adds AppSettings.correctedTime, in seconds, to each step's time, which is in
        /// milliseconds. For example, 0.25 adds 250. With no argument it works on _steps.
        /// </summary>
        private void UpdateTime(List<GameStep> steps = null)
        {
            steps ??= _steps;
            foreach (var step in steps)
            {
                step.time += (ushort)(AppSettings.correctedTime * 1000f);
            }
        }

        IEnumerator StartGameAndWait(List<GameStep> steps, uint? hash = null,
            bool startAndPause = true, bool showHints = true, bool inline = false, bool autoGame = false, GameSequence gameSeq = null)
        {
            // When the device is not idle in GM_WAIT, EndGame is queued and the coroutine waits
            // for the device to reach GM_WAIT.
            if (testFlags != TestFlags.GM_WAIT)
            {
                EndGame();
                // Ждем перехода в GM_WAIT, НО считаем прогрессом любой переход
                // поколения соединения (сокет переподключился). Таймаут от
                // последнего прогресса: залипание отсекается за StartWaitTimeoutSec
                // вместо вечного ожидания.
                int lastGen = soroban?.webSocket?.Generation ?? 0;
                float deadline = Time.realtimeSinceStartup + StartWaitTimeoutSec;
                while (testFlags != TestFlags.GM_WAIT)
                {
                    int g = soroban?.webSocket?.Generation ?? 0;
                    if (g != lastGen)
                    {
                        lastGen = g;
                        deadline = Time.realtimeSinceStartup + StartWaitTimeoutSec;
                    }
                    if (Time.realtimeSinceStartup >= deadline) break;
                    yield return null;
                }

                if (testFlags != TestFlags.GM_WAIT)
                {
                    // Устройство так и не перешло в GM_WAIT — отпускаем
                    // заблокированный сорабан (isFinish), чтобы не вешать других.
                    stepToSend = -1;
                    stateToSend = null;
                    isFinish = true;
                    DebugEx.LogWarning(
                        $"{soroban?.Title}: StartGameAndWait aborted - no progress toward GM_WAIT in {StartWaitTimeoutSec}s (device truly stuck)");
                    MelraRa.Telemetry.EAnomalyMonitor.I?.OnEvent(soroban?.MAC, "gamestart-stuck", (long)(Time.realtimeSinceStartup * 1000f));
                    yield break;
                }
            }

            // Game state is reset only after the device is in GM_WAIT.
            _pause = startAndPause;
            _steps = new List<GameStep>(steps);
            _showHints = showHints;
            _inline = inline;
            this.autoGame = autoGame;
            this.gameSeq = gameSeq;
            if (hash == null)
                this.hash = ESUtils.GetHash();
            else
                this.hash = hash.Value;
            timeOutMatch = (ushort)(showHints ? 10 : AppSettings.maxTestStepTimeout);
            CurrentStep = 0;
            _currentGameStep = _steps[0];
            stepToSend = -1;
            stateToSend = null;
            userInputTimer = 0;
            userInputTime = 0;
            isFinish = false;
            // Both pending fields were cleared above, so this call sends step 0 in Step mode at
            // once.
            SendCurrentStep(TestMode.Step, -1);
        }

        /// <summary>
        /// stepToSend and stateToSend hold the pending command, and -1 or null means nothing is
        /// pending. SendCurrentStep prefers them over its arguments. OnStatusStep clears them when
        /// the device reports stepToSend as its step.
        /// </summary>
        private int stepToSend = -1;
        private TestMode? stateToSend = null;
        /// <summary>
        /// Records the target only: SendCurrentStep is called with wait, so the request goes out on
        /// the next SendTestStep1. The log entry and the testMode update happen only when the step
        /// or the mode actually changes.
        /// </summary>
        public void ChangeStep(int step)
        {
            if (stepToSend != step || stateToSend != TestMode.Step)
            {
                stepToSend = step;
                stateToSend = TestMode.Step;
                Log($"Переключение на шаг:{step}");
                SendCurrentStep(TestMode.Step, wait: true);
                return;
            }
            stepToSend = step;
            stateToSend = TestMode.Step;
        }

        /// <summary>
        /// Queues EndGame mode for whatever step is pending, and the next SendTestStep1 sends it.
        /// </summary>
        public void EndGame()
        {
            stateToSend = TestMode.EndGame;
            SendCurrentStep(TestMode.EndGame, wait: true);
        }

        /// <param name="step">Шаг для отправки</param>
        /// <param name="wait">Если true, значит не отправлять, а ждать следующего шага</param>
        private void SendCurrentStep(TestMode testMode, int step = -1, bool wait = false)
        {

            // The step is chosen in this order: the explicit step, otherwise CurrentStep. A
            // pending stepToSend overrides both and is cast to byte. A pending stateToSend
            // overrides the mode argument.
            var tmpStep = step >= 0 ? step : CurrentStep;
            if (stepToSend >= 0)
            {
                tmpStep = (byte)stepToSend;
            }
            if (stateToSend != null)
            {
                testMode = stateToSend.Value;
            }

            this.testMode = testMode;
            uint tgtNumber = 0;
            if (_steps != null && tmpStep < _steps.Count)
            {
                tgtNumber = _steps[tmpStep].tgtNumber;
                // A forceStep redirects the send to that index but keeps the target of the
                // original step. Example: while pending step 3 has forceStep 199, sends go to 199.
                // Once the device reports 199, the next send of step 3 clears forceStep and goes
                // to step 3.
                if (_steps[tmpStep].forceStep > 0)
                {
                    if (CurrentStep != _steps[tmpStep].forceStep)
                    {
                        tmpStep = _steps[tmpStep].forceStep;
                    }
                    else
                    {
                        _steps[tmpStep].forceStep = 0;
                    }
                }
            }
            else
            {
                // For 197 and 199 the index is sent unchanged with target 0. Any other
                // out-of-range index becomes EndGame at step 0, so with 5 steps index 5 is sent as
                // EndGame, step 0. A forceStep of 198 does not reach this branch, because the
                // redirect happens in the in-range branch.
                switch (tmpStep)
                {
                    case ReservedStep:
                    case HintShowStepIndex:
                        break;
                    default:
                        this.testMode = TestMode.EndGame;
                        tmpStep = 0;
                        break;
                }
            }


            // With wait, the resolved mode is still stored in this.testMode, and SendTestStep1
            // later reuses it.
            if (!wait)
            {
                SendTestStep(tmpStep, this.testMode, hash, tgtNumber, timeOutMatch);
            }
        }

        /// <summary>
        /// Handles one status message in a fixed order: step change, matchTime logging, state
        /// change, button count, then LED start time.
        /// </summary>
        private void OnStatusStep(TorleLix soroban, Msg<EStatus> response)
        {
            if (this.soroban.MAC != soroban.MAC) return;
            _lastStatus = response.AppMsg;

            var state = response.AppMsg.state;


            if (CurrentStep != _lastStatus.step)
            {
                CurrentStep = _lastStatus.step;
                _currentGameStep = CurrentStep < _steps?.Count ? _steps[CurrentStep] : null;
                isFinish = false;
                if (_currentGameStep != null)
                {
                    // _testStepState still holds the previous state here, because the state is
                    // updated later in this method. The startStepTime check keeps any earlier
                    // stamp.
                    if (_testStepState == TestStepState.WaitUserInput && _currentGameStep.startStepTime == 0)
                    {
                        _currentGameStep.startStepTime = ESUtils.GetNowUnixTime();
                    }
                }

                // The device has reached the pending step, so the pending command is complete.
                if (CurrentStep == stepToSend)
                {
                    stepToSend = -1;
                    stateToSend = null;
                }

                // When the device reports step 198, for example after DisableHintAndEnd, EndGame
                // is queued.
                if (CurrentStep == EndGameStepIndex)
                {
                    EndGame();
                }


                // In auto mode every new step restarts the UpdateTimer clock.
                if (autoGame)
                {
                    StartTimer();
                }

                Singleton<ESManager>.I.OnStepChanged?.Invoke(soroban, CurrentStep);
            }

            if (lastMatchTime != _lastStatus.matchTime)
            {
                var time = ESUtils.GetNowUnixTime();
                Log($"Change matchTime: {_lastStatus.matchTime}, "
                    + $"Delta: {_lastStatus.matchTime - lastMatchTime}. "
                    + $"Delta from Now: {time - _lastStatus.matchTime} "
                    + $"Delta from start step = {time - _currentGameStep?.startStepTime}");
                lastMatchTime = _lastStatus.matchTime;
            }

            if (_testStepState != state)
            {
                if (state == TestStepState.WaitUserInput)
                {
                    if (_currentGameStep != null)
                    {
                        _currentGameStep.startStepTime = ESUtils.GetNowUnixTime();
                    }
                }
                else if (state == TestStepState.CorrectAnswer)
                {
                    Singleton<ESManager>.I.OnStepCorrect?.Invoke(this.soroban, _lastStatus.step, _lastStatus.matchTime);
                }
                else if (state == TestStepState.HintShow)
                {
                    Singleton<ESManager>.I.OnStepHint?.Invoke(this.soroban, _lastStatus.step, 0);
                }

                _testStepState = state;
                // This event also runs this class's own OnTestStateChanged. That handler stamps
                // startStepTime again on WaitUserInput and records correctness.
                Singleton<ESManager>.I.OnTestStateChanged?.Invoke(this.soroban, state);
            }

            // Only a change in btnCount counts as a press, and only while the flags are GM_STEP. A
            // drop back to 0 updates the stored count without raising an event.
            var btnCount = _lastStatus.btnCount;
            if (_currentBtnCount != btnCount)
            {
                _currentBtnCount = btnCount;
                if (btnCount != 0)
                {
                    if (testFlags == TestFlags.GM_STEP)
                    {
                        Singleton<ESManager>.I.OnButtonPressed?.Invoke(this.soroban, btnCount);
                        DebugEx.Log($"Button Pressed: {btnCount}");
                    }
                }
            }

            // Each status with a nonzero matchTime while in WaitStartTime overwrites the LED start
            // time, so the value from the latest such status is kept.
            if (_testStepState == TestStepState.WaitStartTime && _lastStatus.matchTime > 0)
            {
                _ledStartTime = _lastStatus.matchTime;
            }
        }

        private ulong _ledStartTime;
        private int _currentBtnCount;

        private void OnDigitsChanged(TorleLix soroban, int value)
        {
            if (this.soroban.MAC != soroban.MAC) return;

            // The change count and the correctness check run only while hints are not allowed.
            if (_steps?.Count > 0 && _currentGameStep != null && !allowHints)
            {
                _currentGameStep.changedCount++;
                var number = _currentGameStep.tgtNumber;
                CheckCorrect(number);
            }
            if (_steps?.Count > 0)
            {
                // Every value is recorded on the first step, whatever the current step is.
                _steps[0].AddNumber(value);
                // afterAllowedHints is set at most once: when hints are allowed and the first
                // step's numbers list is empty after AddNumber.
                if (allowHints && !_steps[0].afterAllowedHints && _steps[0].numbers.Count == 0)
                {
                    _steps[0].afterAllowedHints = true;
                }
            }
            
        }
        
        private void OnTestStateChanged(TorleLix soroban, TestStepState state)
        {
            if (this.soroban.MAC != soroban.MAC) return;

            var curStep = GetStep(CurrentStep);

            switch (state)
            {
                case TestStepState.WaitUserInput:
                    if (curStep != null)
                    {
                        curStep.startStepTime = ESUtils.GetNowUnixTime();
                    }
                    break;
                case TestStepState.CorrectAnswer:

                    if (curStep != null)
                    {
                        curStep.correct = true;
                        curStep.correctMatchTime = _lastStatus.matchTime;
                        // correctTime is the difference between two Unix timestamps: the device's
                        // matchTime at the correct answer minus the local stamp taken when
                        // WaitUserInput began.
                        curStep.correctTime = (int)(curStep.correctMatchTime - curStep.startStepTime);
                    }

                    break;
                case TestStepState.HintShow:
                    if (curStep != null)
                    {
                        curStep.correct = false;
                    }
                    // wasHint marks a hint shown while hints are not allowed. StartGame and
                    // ResetWasHints clear it, and CheckEnd passes it on.
                    if (!allowHints)
                    {
                        wasHint = true;
                    }
                    break;
                case TestStepState.Error100:
                case TestStepState.ErrorOtherGameActive:
                case TestStepState.ErrorBadParameter:
                case TestStepState.ErrorBadHash:
                case TestStepState.ErrorExpired:
                case TestStepState.ErrorAssign:
                    // On a device error, the device's hash replaces the local one and EndGame is
                    // queued.
                    hash = _lastStatus.testHash;
                    EndGame();
                    break;
                case TestStepState.WaitStartTime:

                    break;
                case TestStepState.Stop:
                    break;
                case TestStepState.End:
                    break;
                default:
                    hash = _lastStatus.testHash;

                    break;
            }

            // Time in WaitUserInput is added when the state is left. Entering at 10.0 s and
            // leaving at 14.5 s adds 4.5 s.
            if (_prevStepState == TestStepState.WaitUserInput)
            {
                userInputTime += Time.realtimeSinceStartup - _prevStateTime;
            }

            _prevStateTime = Time.realtimeSinceStartup;
            _prevStepState = state;
        }

        private void OnTestFlagChanged(TorleLix soroban, TestFlags flags)
        {
            if (this.soroban.MAC != soroban.MAC) return;
            testFlags = flags;
            this.soroban.gameStepActive = testFlags is TestFlags.GM_STEP_START or TestFlags.GM_STEP_STARTING or TestFlags.GM_STEP;
        }

        /// <summary>
        /// Queues Hint mode for the pending step. As with ChangeStep, nothing is sent until
        /// SendTestStep1.
        /// </summary>
        public void ShowCurrentHint()
        {
            Log($"Показана подсказка: {_currentGameStep?.tgtNumber}");
            stateToSend = TestMode.Hint;
            SendCurrentStep(TestMode.Hint, wait:true);
        }

        internal void ShowNumberHint(uint number, bool showCorrect = true, bool toNextStep = false, bool ignoreHigh = false)
        {
            if (_currentGameStep == null) return;

            Log($"Показана подсказка: {number}");
            if (ignoreHigh)
            {
                number = ESUtils.GetWithHigh(number, (uint)CurrentValue);
            }

            if (!toNextStep)
            {
                // Without toNextStep, forceStep 199 makes the next send go to the hint index
                // instead of this step.
                _currentGameStep.forceStep = HintShowStepIndex;
            }
            if (showCorrect)
            {
                _currentGameStep.tgtNumber = number;
                ShowCurrentHint();
                return;
            }
            // For a hint with a wrong value, the target is chosen to differ from the dial: 9 when
            // the dial shows 0, otherwise 0.
            if (CurrentValue == 0)
            {
                _currentGameStep.tgtNumber = 9;
                ShowCurrentHint();
                return;
            }
            _currentGameStep.tgtNumber = 0;
            ShowCurrentHint();
        }

        internal void DisableHint()
        {
            Log($"Выключена подсказка");
            stateToSend = TestMode.Step;
            SendCurrentStep(TestMode.Step, wait: true);
        }

        internal void DisableHintAndEnd()
        {
            if (_currentGameStep == null) return;

            Log($"Выключена подсказка и завершение");
            stateToSend = TestMode.Step;
            _currentGameStep.tgtNumber = 0;
            // forceStep 198 is sent as a Step-mode index. When the device reports 198,
            // OnStatusStep queues EndGame.
            _currentGameStep.forceStep = EndGameStepIndex;
            SendCurrentStep(TestMode.Step, wait: true);
        }

        internal void DisableCorrectHints()
        {
            if (_currentGameStep == null)
                return;

            // Turns auto mode off, sets the match timeout to its maximum and forces reserved step
            // 197 for the next send.
            autoGame = false;
            SetTimeoutMatch(ushort.MaxValue);

            _currentGameStep.forceStep = ReservedStep;
            DisableHint();
        }
       

        [CanBeNull]
        internal GameStep GetStep(int step)
        {
            // Returns null for a negative index, an index past the end, or before any game has
            // started.
            return step < _steps?.Count && step >= 0 ? _steps[step] : null;
        }

        public List<GameStep> GetSteps()
        {
            return _steps;
        }

        internal ulong GetLedStartTime()
        {
            return _ledStartTime;
        }

        internal void ResetWasHints()
        {
            wasHint = false;
        }

        public static void Log(string message)
        {
            DebugEx.Log(message.AddColorTag(Colors.Yellow));
        }

        internal void SetTimeoutMatch(ushort value) => timeOutMatch = value;

        public void SendTestStep(int testOfs, TestMode testMode, uint testHash, uint tgtNumber, ushort timeOutMatch)
        {
            // Marks the device as active and resets its tick counter before the request is built.
            // testOfs is sent as a byte.
            soroban.gameStepActive = true;
            soroban.tickCounter = 0;

            RequestBuilder.Create("SendTestStep").Add(
                RequestData.TestStepData((byte)testOfs, testMode, testHash, tgtNumber, timeOutMatch)).SendAsFirst(soroban.requestHelper);
        }

        /// <summary>
        /// Sends the pending step and mode, reusing the mode stored by the last SendCurrentStep.
        /// </summary>
        public void SendTestStep1()
        {
            SendCurrentStep();
        }
        
        private void SendCurrentStep()
        {
            SendCurrentStep(testMode);
        }

        private float _testStepTimer;

        public void UpdateTimer(float deltaTime)
        {
            if (_pause) return;

            // Each state's limit is compared with real time since StartTimer, not with the sum of
            // deltaTime, which only feeds userInputTimer.
            float timeFromLastWait = Time.realtimeSinceStartup - _testStepTimer;
            if (_testStepState != null)
            {
                switch (_testStepState)
                {
                    case TestStepState.WaitUserInput:
                    {

                        userInputTimer += deltaTime;
                        float waitTime;
                        // In auto mode the sequence's total time is compared as it is. Otherwise
                        // the step's time in milliseconds gets the bonus in Homework mode with
                        // Eabacus and is then converted to seconds, so 5000 waits 5 s.
                        if (autoGame)
                            waitTime = gameSeq.GetTotalTime();
                        else
                        {
                            waitTime = _currentGameStep?.time ?? 0;
                            if (NewRoomController.mode == Mode.Homework && NewRoomController.Eabacus)
                                waitTime = AppSettings.GetWithBonusTime(waitTime);
                            waitTime /= 1000f;
                        }
                        if (timeFromLastWait >= waitTime)
                        {
                            _pause = true;

                            if (!autoGame)
                            {
                                // In manual mode the timer stops without a hint when hints are
                                // off, when the game is inline, or on the last step outside Lesson
                                // mode.
                                if (!_showHints || _inline || (
                                        NewRoomController.mode != Mode.Lesson &&
                                        _currentGameStep?.isLastStep == true))
                                {
                                    return;
                                }
                            }

                            ShowCurrentHint();

                            if (autoGame)
                            {
                                StartTimer();
                            }
                        }

                        break;
                    }
                    case TestStepState.HintShow:
                    {
                        if (timeFromLastWait >= 1)
                        {
                            // After one second, manual mode stays unpaused and checks again on
                            // each call until the dial shows the hinted target. Auto mode moves on
                            // at once.
                            if (CurrentValue != _currentGameStep?.tgtNumber && !autoGame)
                            {
                                break;
                            }
                            if (autoGame)
                            {
                                ChangeStep(CurrentStep + 1);
                            }
                            _pause = true;
                        }
                        break;
                    }
                    case TestStepState.CorrectAnswer:
                    {
                        // CheckEnd runs on every call while the answer is correct, before the
                        // one-second delay.
                        CheckEnd();
                        if (timeFromLastWait >= 1)
                        {
                            if (autoGame)
                            {
                                ChangeStep(CurrentStep + 1);
                            }
                            _pause = true;
                        }

                        break;
                    }
                }
            }
        }

        private void CheckEnd()
        {
            // Raises OnLessonStateEnding once on the last step. isFinish blocks repeats until a
            // step change or a new game clears it.
            if (!isFinish && IsLastStep)
            {
                isFinish = true;
                _pause = true;
                Singleton<ESManager>.I.OnLessonStateEnding?.Invoke(soroban, wasHint, CurrentValue);
            }
        }

        public void StartTimer()
        {
            _testStepTimer = Time.realtimeSinceStartup;
            _pause = false;

        }

        public void StopTimer()
        {
            _pause = true;
        }

        public bool IsStepGameActive() => soroban.gameStepActive;

        /// <summary>
        /// Возвращает true, если текущий шаг имеет переданное состояние
        /// </summary>
        public bool CheckState(TestStepState state) => _testStepState == state;

        /// <summary>
        /// Сорабан подключен и игровой сценарий начался
        /// </summary>
        public bool CheckReadyState() => soroban?.IsConnected == true
                                         && testFlags is TestFlags.GM_STEP_START or TestFlags.GM_STEP_STARTING && _ledStartTime != 0;

        /// <summary>
        /// Урок готов к началу
        /// </summary>
        internal bool CheckLessonReadyState()
        {
            return _testStepState == TestStepState.WaitUserInput || _testStepState == TestStepState.CorrectAnswer || _testStepState == TestStepState.HintShow;
        }

        /// <summary>
        /// Сверяет текущий шаг с переданным, если они не совпадают переходит к нужному
        /// </summary>
        /// <returns>Совпадает ли текущий шаг с переданным</returns>
        internal bool CheckCurrentStepLesson(int operationIndex)
        {
            // A CurrentStep outside the step list does not match.
            var step = GetStep(CurrentStep);
            // A step matches only when both its lesson state index and its in-lesson index agree.
            // Otherwise the step returned by TestStepGameManager is queued.
            var result = step != null && step.lessonStateIndex == Singleton<LessonsController>.I.CurrentState && step.inLessonIndex == operationIndex;
            if (!result)
            {
                var newStepIndex = TestStepGameManager.GetStepForCurrentLesson(operationIndex);
                ChangeStep(newStepIndex);
            }

            return result;
        }

        internal bool ChangeStepSimulator(int operationIndex)
        {
            // Here the operation index is used directly as the step index.
            var res = CurrentStep == operationIndex;
            if (!res)
            {
                ChangeStep(operationIndex);
            }
            return res;
        }

        internal void SetStartTime(int i, ulong time)
        {
            // Indexes past the end are ignored.
            if (i < _steps.Count)
            {
                _steps[i].startStepTime = time;
            }
        }
    }
}
