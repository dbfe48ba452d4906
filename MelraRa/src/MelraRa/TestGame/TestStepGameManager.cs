/*
 * Coordinates step-based test games across one or more soroban devices. Lessons, simulator
 * sequences and homework are turned into lists of GameStep targets. ApplyToSelected gives each
 * selected device its own copy: in the teacher app it walks the MACs from SetMacs, and elsewhere
 * it reaches only the connected device at ESConfig.LastMAC. Singular queries and calls go to the
 * LastMAC device's game, and the plural forms check or act on every selected game. lessonIndexes,
 * filled by the lesson Start, records where each lesson's steps begin for ChangeStep and
 * GetStepForCurrentLesson.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using MelraRa.Utils;
using UnityEngine;
using MelraRa.WebSocketHelper;
using MelraRa.WebSocketHelper.Types;
using JetBrains.Annotations;
using Api.Types;
using static Api.HomeworkApi;

namespace MelraRa.TestGame
{
    public static class TestStepGameManager
    {
        /// <summary>
        /// These properties read the LastMAC device's game and fall back to false or 0 when there
        /// is no such device or game; setting WasHint without one does nothing.
        /// </summary>
        public static bool IsGameStopped => GetTestGame()?.GameStopped ?? false;
        internal static int CurrentValue => GetTestGame()?.CurrentValue ?? 0;
        internal static bool WasHint
        {
            get => GetTestGame()?.wasHint ?? false;
            set
            {
                var game = GetTestGame();
                if (game != null) game.wasHint = value;
            }
        }

        /// <summary>
        /// Maps a lesson state index to the position of that lesson's first step in the flat list
        /// built by Start; only Abacus and Mind states get entries.
        /// </summary>
        private static readonly Dictionary<int, int> lessonIndexes = new();
        private static List<LessonState>? currentStates;
        private static string[]? _macs;
        /// <summary>
        /// Snapshot taken by SetMacs; devices without a game at that moment are left out.
        /// </summary>
        private static List<TestStepGame>? _testStepGames;


        /// <summary>
        /// Only Abacus and Mind states become steps, and Abacus steps carry running sums. A leading
        /// step with target 0 and in-lesson index -1 is added unless an Abacus state has setFirst.
        /// For operations "3","5" without setFirst the steps are (0, -1, first), (3, 0, first), (8,
        /// 1, last); with setFirst they are (3, -1, first), (8, 0, last).
        /// </summary>
        public static void Start(List<LessonState> states)
        {
            lessonIndexes.Clear();
            currentStates = new List<LessonState>();

            var steps = new List<GameStep>();
            for (var i = 0; i < states.Count; i++)
            {
                var state = states[i];
                var type = state.typeAction;
                if (type != TypeAction.Abacus && type != TypeAction.Mind) continue;

                lessonIndexes[i] = steps.Count;

                state.index = i;
                currentStates.Add(state);

                var sum = 0;

                // The cast truncates before scaling, so a checkTime of 2.7 gives 2000.
                var checkTime = (int)state.checkTime * 1000;

                var stepIndex = 0;

                if (!state.setFirst || type == TypeAction.Mind)
                {
                    stepIndex = 0;

                    steps.Add(new GameStep(0, checkTime, i, -1, true, false));
                }
                else
                {
                    stepIndex = -1;
                }

                if (type == TypeAction.Abacus)
                    for (var j = 0; j < state.operations.Count; j++)
                    {
                        sum += int.Parse(state.operations[j]);
                        steps.Add(new GameStep(
                            sum,
                            checkTime,
                            i,
                            j + stepIndex,
                            j == 0,
                            j == state.operations.Count - 1));
                    }
                else if (type == TypeAction.Mind)
                {
                    // A Mind state becomes one step holding the total of all operations, marked
                    // both first and last, placed after its leading zero step.
                    sum = state.operations.Sum(operation => int.Parse(operation));
                    steps.Add(new GameStep(
                        sum,
                        checkTime,
                        i,
                        stepIndex,
                        true,
                        true));
                }
            }

            Start(steps);
        }

        /// <summary>
        /// Each selected device gets its own copy of the list, and the remaining StartGame
        /// arguments are fixed for lesson play.
        /// </summary>
        public static void Start(List<GameStep> steps)
        {
            ApplyToSelected(soroban => soroban.testStepGame.StartGame(CopySteps(steps), null, true, true, false, false, null));
        }

        /// <summary>
        /// Each device gets its own steps, as its game writes its answers and times into them.
        /// </summary>
        private static List<GameStep> CopySteps(List<GameStep> steps) => steps.ConvertAll(s =>
            new GameStep((int)s.tgtNumber, s.time, s.lessonStateIndex, s.inLessonIndex, s.isFirstStep, s.isLastStep));

        [CanBeNull]
        public static TestStepGame? GetTestGame()
        {
            // The LastMAC device's game, or null when that device is not found or has no game.
            return Singleton<ESManager>.I.GetByMac(ESConfig.LastMAC)?.testStepGame;
        }

        /// <summary>
        /// MACs with no device or no game are dropped, so the result can be shorter than the input.
        /// </summary>
        public static List<TestStepGame> GetTestGames(string[] macs)
        {
            return macs.Select(x => Singleton<ESManager>.I.GetByMac(x)?.testStepGame)
                .Where(x => x != null).Select(x => x!).ToList();
        }

        public static List<TestStepGame>? GetSelectedTestGames()
        {
            return _testStepGames;
        }

        public static bool CheckState(TestStepState state)
        {
            return GetTestGame()?.CheckState(state) ?? false;
        }

        public static bool CheckStatesAll(TestStepState state)
        {
            // The plural checks return false before SetMacs has run, and true for an empty
            // selection, since TrueForAll holds on an empty list.
            return GetSelectedTestGames()?.TrueForAll(x => x.CheckState(state)) ?? false;
        }

        public static bool CheckFlagsAll(TestFlags flags)
        {
            return GetSelectedTestGames()?.TrueForAll(x => x.testFlags == flags) ?? false;
        }

        public static bool IsStepGameActive()
        {
            return GetTestGame()?.IsStepGameActive() ?? false;
        }

        public static bool IsStepGamesActive()
        {
            return GetSelectedTestGames()?.TrueForAll(x => x.IsStepGameActive()) ?? false;
        }

        public static bool CheckReadyState()
        {
            return GetTestGame()?.CheckReadyState() ?? false;
        }

        public static bool CheckReadyStates(string[] macs)
        {
            return GetTestGames(macs).TrueForAll(x => x.CheckReadyState());
        }

        public static float GetLedFirstDelay()
        {
            var game = GetTestGame();
            return game != null ? GetLedFirstDelay(game.GetLedStartTime()) : 0;
        }

        /// <summary>
        /// Returns the seconds from now until the LED start time, minus allTime and never below 0.
        /// With allTime 4, a start 10000 ahead of now gives 6, and one 2000 ahead gives 0.
        /// </summary>
        public static float GetLedFirstDelay(ulong time, float allTime = 4)
        {
            var now = ESUtils.GetNowUnixTime();
            var result = time > now ? (time - now) / 1000.0f : 0f;
            if (result < allTime) result = allTime;
            return result - allTime;
        }

        internal static int? GetCurrentStepIndex()
        {
            return GetTestGame()?.CurrentStep;
        }

        internal static bool ChangeStepSimulator(int operationIndex)
        {
            return GetTestGame()?.ChangeStepSimulator(operationIndex) ?? false;
        }

        /// <summary>
        /// Returns false if any active simulator rejects the step. A device with no active step
        /// game leaves the result as it is.
        /// </summary>
        internal static bool ChangeStepSimulators(int operationIndex)
        {
            var result = true;
            ApplyToSelected(x =>
            {
                if (x.gameStepActive)
                {
                    if (x.testStepGame?.ChangeStepSimulator(operationIndex) == false)
                        result = false;
                }
            });
            return result;
        }

        /// <summary>
        /// Without rawSeq, the targets are running sums in e-abacus mode, or just 0 and the total
        /// otherwise: sequence 2, 3, -1 gives 2, 5, 4 or 0, 4. Every step's time is delay scaled by
        /// 1000.
        /// </summary>
        internal static void StartSimulators(int[] sequence, float delay, bool eabacus, bool inline
            , bool showHints = false, bool rawSeq = false, bool autoGame = false, GameSequence? gameSeq = null)
        {
            var list = new List<int>();

            var sum = 0;

            if (rawSeq)
            {
                list = sequence.ToList();
            }
            else
            {
                foreach (var t in sequence)
                {
                    sum += t;
                    if (eabacus)
                        list.Add(sum);
                }

                if (!eabacus)
                {
                    list.Add(0);
                    list.Add(sum);
                }
            }

            var steps = list.ConvertAll(i => new GameStep((uint)i, (ushort)(delay * 1000)));
            // Last() throws on an empty list, which happens when there are no targets, as with an
            // empty sequence under rawSeq or in e-abacus mode.
            steps.Last().isLastStep = true;

            ApplyToSelected(soroban => soroban.testStepGame.StartGame(CopySteps(steps), null, true, showHints, inline, autoGame
                , gameSeq));
        }

        /// <summary>
        /// Multiplication homework becomes one step with the sequence result and
        /// currentHomework.multTime. E-abacus homework gets one running-sum step per operation,
        /// timed by each operation's own time, or by the sequence total scaled by 1000 when inline.
        /// Any other homework is a single step with the total and a fixed 4000.
        /// </summary>
        internal static void StartHomework(GameSequence sequence, bool eabacus, bool inline, bool isMult = false,
            bool showHints = true)
        {
            var steps = new List<GameStep>();
            var sum = 0;
            if (isMult)
            {
                sum = sequence.GetResult();
                steps.Add(new GameStep((uint)sum, (ushort)(currentHomework.multTime * 1000)));
            }
            else if (eabacus)
            {
                var time = (ushort)(sequence.GetTotalTime() * 1000);
                foreach (var t in sequence.operations)
                {
                    sum += t.GetNumber();
                    steps.Add(new GameStep((uint)sum, !inline ? (ushort)t.time : time));
                }
            }
            else
            {
                foreach (var t in sequence.operations) sum += t.GetNumber();
                steps.Add(new GameStep((uint)sum, 4000));
            }

            // Only the final step is flagged last; the list has at least one step unless e-abacus
            // homework has no operations.
            steps[^1].isLastStep = true;

            ApplyToSelected(soroban => soroban.testStepGame.StartGame(CopySteps(steps)
                , null, true, showHints, inline, false, null));
        }
        
        /// <summary>
        /// An active game jumps to the first step of the given lesson state's block. A device
        /// without an active step game triggers StartCurrentLesson instead, which rebuilds the
        /// lesson and restarts it on every selected device. currentState must be an index that
        /// Start registered, or the dictionary lookup throws.
        /// </summary>
        internal static void ChangeStep(int currentState)
        {
            ApplyToSelected(soroban =>
            {
                if (soroban.testStepGame.GameStepActive)
                {
                    TestStepGame.Log(global::Utils.JsonHelper.ToLogFormat(Singleton<LessonsController>.I.GetCurrentState().operations));
                    soroban.testStepGame.ChangeStep(lessonIndexes[currentState]);
                }
                else
                {
                    StartCurrentLesson();
                }
            });
        }

        internal static int GetStepForCurrentLesson(int operationIndex)
        {
            var currentState = Singleton<LessonsController>.I.CurrentState;
            // The +1 moves past the first step of the block: a block starting at 4 with operation
            // 2 gives 7.
            return lessonIndexes[currentState] + operationIndex + 1;
        }

        internal static void StartCurrentLesson()
        {
            Start(Singleton<LessonsController>.I.states);
        }

        internal static void EndGame()
        {
            ApplyToSelected(soroban => soroban.testStepGame.EndGame());
        }

        internal static void EndGames()
        {
            ApplyToSelected(soroban => soroban.testStepGame.EndGame());
        }

        internal static void ShowHint()
        {
            GetTestGame()?.ShowCurrentHint();
        }

        internal static void ShowHints()
        {
            ApplyToSelectedGames(static x => x?.ShowCurrentHint());
        }

        internal static void ShowNumberHint(uint number, bool showCorrect = true)
        {
            GetTestGame()?.ShowNumberHint(number, showCorrect, false, false);
        }

        internal static void ShowNumberHints(uint number, bool showCorrect = true, bool toNextStep = false
            , bool ignoreHigh = false)
        {
            ApplyToSelectedGames(x => x?.ShowNumberHint(number, showCorrect, toNextStep, ignoreHigh));
        }

        internal static void DisableHint()
        {
            GetTestGame()?.DisableHint();
        }

        internal static void DisableHints()
        {
            ApplyToSelected(soroban => soroban.testStepGame.DisableHint());
        }

        internal static void DisableCorrectHints()
        {
            ApplyToSelected(soroban => soroban.testStepGame.DisableCorrectHints());
        }

        internal static void DisableHintAndEnd()
        {
            GetTestGame()?.DisableHintAndEnd();
        }

        internal static bool CheckLessonReadyState()
        {
            return GetTestGame()?.CheckLessonReadyState() ?? false;
        }

        internal static bool CheckCurrentStepLesson(int index)
        {
            return GetTestGame()?.CheckCurrentStepLesson(index) ?? false;
        }

        internal static bool IsWasHint()
        {
            return GetTestGame()?.wasHint ?? false;
        }

        internal static void ResetWasHints()
        {
            GetTestGame()?.ResetWasHints();
        }

        internal static void SetTimeoutMatch(ushort value = ushort.MaxValue)
        {
            GetTestGame()?.SetTimeoutMatch(value);
        }

        internal static GameStep? GetStep(int step)
        {
            return GetTestGame()?.GetStep(step);
        }

        /// <summary>
        /// Sets the device selection that the teacher app's ApplyToSelected uses. The game list is
        /// resolved once here, so a device that gains a game later is not included until SetMacs
        /// runs again.
        /// </summary>
        public static void SetMacs(string[] macs)
        {
            _macs = macs;
            _testStepGames = GetTestGames(macs);
        }

        public static string[]? GetMacs()
        {
            return _macs;
        }

        /// <summary>
        /// In the teacher app, the action goes to the MACs from SetMacs; elsewhere it goes only to
        /// a connected device whose MAC equals ESConfig.LastMAC.
        /// </summary>
        internal static void ApplyToSelected(Action<TorleLix> action)
        {
            if (Session.IS_TEACHER_APP)
                Singleton<ESManager>.I.ApplyToMacs(_macs!, action);
            else
                Singleton<ESManager>.I.ApplyToAll(action, soroban =>
                    soroban.IsConnected && soroban.MAC == ESConfig.LastMAC);
        }

        public static bool CheckSelectedState(TestStepState state)
        {
            // Requires SetMacs to have run, since the list is dereferenced directly;
            // CheckStatesAll returns false in that case instead.
            return GetSelectedTestGames()!.TrueForAll(x => x.CheckState(state));
        }

        private static void ApplyToSelectedGames(Action<TestStepGame> action)
        {
            // Passes each device's testStepGame to the action, or null for a null device, which is
            // why callers use ?. on the game.
            ApplyToSelected(x => action?.Invoke(x != null ? x.testStepGame : null!));
        }
    }
}
