/*
 * Coroutine helpers that start test-step games on one or several selected devices and wait until
 * they report ready, change step, get answered or time out. Before starting, a board that does not
 * read zero can hold things up: a nullify window is shown until it does. Every start and wait goes
 * through the static TestStepGameManager. Two static realtime marks feed debug logs, so
 * SaveGmStepStartTimer should run before ShowGmStepTimer, and that before ShowWaitUserInputTimer.
 */
using Api.Types;
using MelraRa.TestGame;
using MelraRa.Utils;
using MelraRa.WebSocketHelper;
using System.Collections;
using System.Linq;
using UnityEngine;
using Utils;

namespace MelraRa.TestGame
{
    public static class TestGameHelper
    {
        /// <summary>
        /// Set by SaveGmStepStartTimer and subtracted in both log methods; if it was never saved,
        /// those intervals count from application startup.
        /// </summary>
        static float stepStartTimer;
        /// <summary>
        /// Set by ShowGmStepTimer, so the GM_STEP to WaitUserInput interval is only meaningful once
        /// that method has run.
        /// </summary>
        static float stepTimer;
        /// <summary>
        /// Single-device start: it waits for CheckReadyState with no timeout and no resend.
        /// </summary>
        public static IEnumerator StartAndWaitSimulator(int[] sequence, bool eabacus, bool inline, float delay, bool needZeroPopup = true)
        {
            if (needZeroPopup)
                yield return WaitZeroNumber();
            TestStepGameManager.StartSimulators(sequence, delay, eabacus, inline);
            yield return new WaitUntil(() => TestStepGameManager.CheckReadyState());
        }
        public static IEnumerator StartAndWaitSimulators(string[] macs,
            int[] sequence,
            bool eabacus,
            bool inline,
            float delay,
            bool needZeroPopup = true,
            bool showHints = false,
            bool rawSeq = false,
            bool autoGame = false,
            GameSequence gameSeq = null)
        {
            // The whole start is resent until CheckReadyStates reports the given macs ready; the
            // number of attempts has no limit.
            bool success = false;
            do
            {
                TestStepGameManager.StartSimulators(sequence, delay, eabacus, inline, showHints, rawSeq, autoGame, gameSeq);
                var startTime = Time.realtimeSinceStartup;
                // Ends on success, on any selected soroban dropping its connection, or after 8
                // real seconds; for example, a start at 10.0 gives up once realtime passes 18.0.
                yield return new WaitUntil(() =>
                {
                    success =TestStepGameManager.CheckReadyStates(macs);
                    var notAllConnected = TestStepGameManager.GetSelectedTestGames().Any(x => !x.soroban.IsConnected);
                    var timeout = Time.realtimeSinceStartup - startTime > 8;
                    var end = success || notAllConnected || timeout;
                    if (end)
                    {
                        DebugEx.Log($"notAllConnected: {notAllConnected}\n" +
                            $"timeout: {timeout}\n" +
                            $"success: {success}");
                    }
                    return end;
                });
                DebugEx.Log($"Wait Time: {Time.realtimeSinceStartup - startTime}");

                var startWaitTime = Time.realtimeSinceStartup;
                // Blocks until every selected soroban is connected again, so a resend waits for
                // devices that dropped.
                yield return new WaitUntil(() => TestStepGameManager.GetSelectedTestGames().All(x => x.soroban.IsConnected));
                DebugEx.Log($"Wait all connected: {Time.realtimeSinceStartup - startWaitTime}");

                yield return new WaitForSeconds(0.1f);
                if (!success)
                {
                    DebugEx.Log("Send again StartAndWaitSimulators");
                }
            }
            while (!success);
        }

        /// <summary>
        /// Matches StartAndWaitMultHomework except that the fourth StartHomework argument is false
        /// here and true there.
        /// </summary>
        internal static IEnumerator StartAndWaitHomework(GameSequence sequence, bool eabacus, bool inline, bool showHints = true)
        {
            yield return WaitZeroNumber();
            TestStepGameManager.StartHomework(sequence, eabacus, inline, false, showHints);
            yield return new WaitUntil(() => TestStepGameManager.CheckReadyState());
        }

        internal static IEnumerator StartAndWaitMultHomework(GameSequence sequence, bool eabacus, bool inline, bool showHints = true)
        {
            yield return WaitZeroNumber();
            TestStepGameManager.StartHomework(sequence, eabacus, inline, true, showHints);
            yield return new WaitUntil(() => TestStepGameManager.CheckReadyState());
        }

        /// <summary>
        /// Starts a one-value sequence with eabacus off and inline on, and runs the callback only
        /// after the device reports ready.
        /// </summary>
        internal static IEnumerator StartOtherGame(int correctN, float delay, bool needZeroPopup, System.Action callback)
        {
            yield return StartAndWaitSimulator(new int[] { correctN }, false, true, delay, needZeroPopup);
            callback?.Invoke();
        }
        /// <summary>
        /// Multi-device counterpart with inline fixed to true; the callback runs only after
        /// StartAndWaitSimulators ends, which happens only on success.
        /// </summary>
        public static IEnumerator StartOtherGames(string[] macs,
            int[] sequence,
            bool eabacus,
            float delay,
            bool needZeroPopup,
            System.Action callback,
            bool showHints = false,
            bool rawSeq = false,
            bool autoGame = false,
            GameSequence gameSeq = null)
        {

            yield return StartAndWaitSimulators(macs, sequence, eabacus, true, delay, needZeroPopup, showHints, rawSeq, autoGame, gameSeq);
            callback?.Invoke();
        }
        static IEnumerator WaitZeroNumber()
        {
            // activate nullify window if there are digits on the board
            if (Singleton<ESManager>.I.GetLastDigits() == 0)
            {
                NullifyWindowTurn(false);
                yield break;
            }

            UILessonPanel.SetNullifyWindowText(0);
            NullifyWindowTurn(true);

            // Polled every frame, so the window stays open until the digits read 0.
            yield return new WaitUntil(() => Singleton<ESManager>.I.GetLastDigits() == 0);

            NullifyWindowTurn(false);
        }

        /// <summary>
        /// The lesson panel is opened before the window is toggled; the null-conditional calls skip
        /// silently when a singleton instance is absent.
        /// </summary>
        internal static void NullifyWindowTurn(bool value)
        {
            DebugEx.Log("NullifyWindowTurn: " + value);
            Singleton<UIPrimeController>.I?.GoLessonPanel();

            if (value)
                Singleton<UILessonPanel>.I?.nullifyLeanWindow.TurnOn();
            else
                Singleton<UILessonPanel>.I?.CloseNulifyWindow(false);
        }
        public static IEnumerator WaitStep(int index)
        {
            // ChangeStepSimulator is called every frame as the condition, and the timer starts
            // only once it returns true.
            yield return new WaitUntil(() => TestStepGameManager.ChangeStepSimulator(index));
            TestStepGameManager.GetTestGame().StartTimer();
        }
        public static IEnumerator WaitSteps(int index)
        {
            yield return new WaitUntil(() => TestStepGameManager.ChangeStepSimulators(index));
            // Starts the timer on every selected game after the step change is accepted.
            TestStepGameManager.ApplyToSelected(x =>
            {
                x.testStepGame.StartTimer();
            });
        }
        /// <summary>
        /// Ends on the correct value or a shown hint. The time limit counts only when isEnd is set,
        /// or when both needDelay and disableTimer are false. With isEnd false and needDelay true,
        /// it waits for an answer or a hint however long that takes.
        /// </summary>
        internal static IEnumerator WaitAnswer(int correctAnswer, float time, bool isEnd = false, bool needDelay = true, bool disableTimer = false)
        {
            var startTime = Time.realtimeSinceStartup;
            yield return new WaitUntil(() =>
            {
                return TestStepGameManager.CurrentValue == correctAnswer ||
                TestStepGameManager.CheckState(TestStepState.HintShow) ||
                ((!disableTimer || isEnd) && (isEnd || !needDelay) && (Time.realtimeSinceStartup - startTime) >= time);
            });
            if (needDelay)
            {
                // Pads to the full time, clamped to at least 0.3 s; with time 5, an answer at 2 s
                // waits 3 s more, and an answer at 6 s waits 0.3 s.
                var delayTime = time - (Time.realtimeSinceStartup - startTime);
                delayTime = Mathf.Clamp(delayTime, 0.3f, time);
                yield return new WaitForSeconds(delayTime);
            }
        }
        internal static IEnumerator WaitAnswers(int correctAnswer, float time, bool isEnd = false, bool needDelay = true, bool disableTimer = false)
        {
            var startTime = Time.realtimeSinceStartup;
            yield return new WaitUntil(() =>
            {
                TestStepGameManager.GetSelectedTestGames();
                var answered = false;
                var hintShown = TestStepGameManager.CheckSelectedState(TestStepState.HintShow);
                // Same timeout rule as WaitAnswer.
                var timedOut = ((!disableTimer || isEnd) && (isEnd || !needDelay) && (Time.realtimeSinceStartup - startTime) >= time);
                return answered || hintShown || timedOut;
            });
            if (needDelay)
            {
                // Same padding as WaitAnswer: the remaining time, clamped between 0.3 s and time.
                var delayTime = time - (Time.realtimeSinceStartup - startTime);
                delayTime = Mathf.Clamp(delayTime, 0.3f, time);
                yield return new WaitForSeconds(delayTime);
            }
        }
        internal static void StartTimer()
        {
            TestStepGameManager.GetTestGame().StartTimer();
        }

        internal static void SaveGmStepStartTimer()
        {
            stepStartTimer = Time.realtimeSinceStartup;
        }

        internal static void ShowGmStepTimer()
        {
            DebugEx.Log(($"GM_STEP_START -> GM_STEP time:{Time.realtimeSinceStartup - stepStartTimer} s.").AddColorTag(Colors.Yellow, true));
            stepTimer = Time.realtimeSinceStartup;
        }

        internal static void ShowWaitUserInputTimer()
        {
            DebugEx.Log(($"GM_STEP -> WaitUserInput time:{Time.realtimeSinceStartup - stepTimer} s.").AddColorTag(Colors.Yellow, true));
            DebugEx.Log(($"GM_STEP_START -> WaitUserInput time:{Time.realtimeSinceStartup - stepStartTimer}").AddColorTag(Colors.Yellow, true));
        }

        /// <summary>
        /// Stamps start-time slot i with the current Unix time on each selected game.
        /// </summary>
        internal static void SetStartTimes(int i)
        {
            TestStepGameManager.ApplyToSelected(x =>
            {
                x.testStepGame.SetStartTime(i, ESUtils.GetNowUnixTime());
            });
        }

        /// <summary>
        /// Applies the hint permission to each selected game at once.
        /// </summary>
        internal static void SetAllowHints(bool flag)
        {
            TestStepGameManager.ApplyToSelected(x =>
            {
                x.testStepGame.allowHints = flag;
            });
        }
    }
}
