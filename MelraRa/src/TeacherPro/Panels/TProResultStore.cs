/*
 * Holds one pupil's result for one example, plus a plain CloneResultStore with similar fields. A
 * ResultStore is filled in one of three ways: from a device summary, from device stat messages
 * that arrive in parts and are merged by offset, or from an online ResultEvent. Each device update
 * recomputes isCorrect and refreshes the attached UIResultStore, whose refresh reads the store
 * back. For JSON, soroban and student are excluded and user_id is written from the student.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraRa;
using MelraRa.Utils;
using MelraRa.WebSocketHelper;
using Newtonsoft.Json;
using TeacherPro.Lessons;
using TeacherPro.UIPrefabs;
using UnityEngine;
using UnityEngine.UI;
using Api.Types;
using MelraRa.WebSocketHelper.Types;
using Utils;

namespace TeacherPro.Panels {
    public class CloneResultStore {
        public float speed;
        public int actions;

        public int answer;
        public int mistakes;
        public string mistakesText;

        public int okNum;

        internal int digits;
        internal bool isCorrect;
    }

    public class ResultStore {
        [JsonIgnore] public TorleLix soroban;
        [JsonIgnore] public Student student;
        public string MAC => soroban?.MAC;
        public float? speed;
        public int actions;
        public int answer;
        public int mistakes;
        public string mistakesText; //Example: 001110
        public int inMindMistakes;
        public string inMindMistakesText; //Example: 001110
        public int correctNum;

        internal int digits;
        internal bool isCorrect;
        internal bool isOnline;
        /// <summary>
        /// This reads student.UserId, so serializing or showing the online status needs the student
        /// to be set.
        /// </summary>
        [JsonProperty] internal int user_id => student.UserId;

        [JsonIgnore] public Dictionary<int, TestClass1Stats> testClassStatistics = new Dictionary<int, TestClass1Stats>();
        [JsonIgnore] public TestClass1Summary testClassSummary = null;
        [JsonIgnore] TeacherPro.UIPrefabs.UIResultStore _view = null;

        public StatType type = StatType.Filled;

        public ResultStore() {

        }

        public ResultStore(TorleLix soroban, Student student) {
            this.soroban = soroban;
            this.student = student;
        }

        public ResultStore(MelraRa.WebSocketApi.Types.ResultEvent result) {
            SetOnlineResult(result);
        }

        /// <summary>
        /// The student is looked up by token. Speed is set to 0, which UIResultStore shows as "-".
        /// Actions is the sequence length, or 1 when there is no sequence.
        /// </summary>
        public void SetOnlineResult(MelraRa.WebSocketApi.Types.ResultEvent result) {
            student = TProApp.GetStudent(result.token);
            isOnline = true;
            speed = 0;
            actions = result.result.sequence?.Length ?? 1;
            answer = result.responseInt;
            isCorrect = result.result.isCorrect;
            // An online pupil gives one answer per example.
            correctNum = isCorrect ? 1 : 0;
        }

        internal void UpdateClassSummary(TestClass1Summary appMsg) {
            var currentExample = LessonManager.I.GetCurrentGame()?.GetSequence();
            var sequenceResult = currentExample?.GetResult();
            // With no current sequence, the raw device digits are the answer. Otherwise the
            // expected result is combined with those digits through GetWithoutHigh.
            answer = (int)(!sequenceResult.HasValue ? (uint)appMsg.digits : ESUtils.GetWithoutHigh((uint)sequenceResult.Value, (uint)appMsg.digits));
            testClassSummary = appMsg;
            speed = appMsg.okAverageMs;
            correctNum = appMsg.okNum;
            digits = appMsg.digits;
            UpdateCorrect();
            UpdateView();
        }


        /// <summary>
        /// Chunks are keyed by offset divided by chunk length, so a repeated chunk overwrites its
        /// slot. For example, length 8 and offset 16 give part 2.
        /// </summary>
        internal void UpdateClassStatistics(TestClass1Stats appMsg, TaskGame game) {
            actions = (int)appMsg.count;
            int partIndex = appMsg.offset / appMsg.stats.Length;
            testClassStatistics[partIndex] = appMsg;
            // This is the final chunk when what is left fits in it. For example, count 20, offset
            // 16 and length 8 leave 4, which is at most 8. The parts are then joined and cut to
            // count, dropping the padding in the last chunk.
            if (appMsg.count - appMsg.offset <= appMsg.stats.Length) {
                uint[] stats;
                if (testClassStatistics.Count == 1) {
                    stats = appMsg.stats;
                } else {
                    stats = testClassStatistics.Values.SelectMany(x => x.stats).ToArray();
                }

                stats = stats.Take((int)appMsg.count).ToArray();
                mistakes = stats.Count(x => x == 0);
                mistakesText = TestClass1Stats.GetMistakesString(stats, game, -1);
                DebugEx.LogObject(mistakesText);
                if (stats.Length == actions) {
                    var currentExample = LessonManager.I.GetCurrentGame()?.GetSequence();
                    // When the last step is nonzero, the answer is replaced with the expected
                    // result. A mismatch with the digits-derived value is only logged.
                    if (currentExample != null && stats[stats.Length - 1] > 0) {
                        var correctAnswer = currentExample.GetResult();
                        var withoutHigh = ESUtils.GetWithoutHigh((uint)correctAnswer, (uint)answer);
                        answer = correctAnswer;
                        if (answer != withoutHigh) {
                            DebugEx.LogException($"Wrong digits in MsgTestClass1Summary, {withoutHigh} - {answer}");
                        }
                    }
                }
            }

            UpdateCorrect();
            UpdateView();
        }

        private void UpdateCorrect() {
            // A result counts as correct only when every action was correct, so it depends on
            // actions coming from the stat messages.
            isCorrect = correctNum == actions;
        }

        internal void SetView(UIResultStore view) {
            _view = view;
        }

        internal void UpdateView() {
            if (_view != null) {
                _view.UpdateView();
            }
        }

        /// <summary>
        /// Set by LessonManager for in-mind games. UIResultStore then shows inMindMistakesText.
        /// </summary>
        public bool inMind = false;
    }
}
