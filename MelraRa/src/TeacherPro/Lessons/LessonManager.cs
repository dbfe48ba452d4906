/*
 * Runs one group lesson at a time. StartLesson builds and starts a GroupLesson for a group and
 * opens game settings. Update advances the lesson timer every frame and offers a continue window
 * once the allotted time is used up. EndLesson saves the current example, shows stats, powers off
 * the pupils' devices outside test mode, and clears the lesson, game and sequence. InitTaskGame,
 * which SendEATask also calls, must run before the result, action and hash checks, because they
 * read the game and sequence it caches. Pupil results come from device messages, online events or
 * the selected test games, and each result is added to the lesson's current example as a
 * ResultStore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using MelraRa;
using MelraRa.ESLocalScanner;
using MelraRa.TestGame;
using MelraRa.Utils;
using MelraRa.WebSocketHelper;
using MelraRa.WebSocketHelper.Types;
using TeacherPro.Panels;
using UnityEngine;
using UnityEngine.UI;
using Api.Types;
using TeacherPro.UIPrefabs;
using Utils;
using Debug = UnityEngine.Debug;
using DevConfig = Utils.DevConfig;

namespace TeacherPro.Lessons {
    public class LessonManager : Singleton<LessonManager>
    {
        /// <summary>
        /// The group shown in the UI, set through SetActiveGroup. GetStringTimer shows lesson time
        /// only while the lesson belongs to this group.
        /// </summary>
        public Group activeGroup;

        public int winStreak = 0;
        /// <summary>
        /// Updated only when a new lesson is created, not when an already active lesson is
        /// reopened.
        /// </summary>
        public int LatestGroupId = 0;

        /// <summary>
        /// Null between lessons. Several accessors below, such as GetCurrentExampleStat and
        /// GetLessonStats, dereference it without a check, so they need a started lesson.
        /// </summary>
        GroupLesson _currentLesson;
        List<Student> _students;
        TaskGame _currentGame;
        GameSequence _currentSequence;

        public TaskGame GetCurrentGame() => _currentGame;

        /// <summary>
        /// Returns -1 when no sequence is set. For Mult games, a negative multIndex picks the last
        /// mult result and any other value indexes the list of mult results. With ignoreHigh and a
        /// nonzero esValue, the expected value is passed through ESUtils.GetWithHigh against the
        /// device value. The gameType read relies on _currentGame and _currentSequence being set
        /// and cleared together.
        /// </summary>
        public int GetCurrentResult(int multIndex = -1, bool ignoreHigh = false, uint esValue = 0) {
            int result = -1;
            if (_currentSequence != null) {
                if (_currentGame.gameType == GameType.Mult) {
                    if (multIndex < 0) {
                        result = _currentSequence.GetLastMultResult();
                    } else {
                        result = _currentSequence.GetMultResults()[multIndex];
                    }
                } else {
                    result = _currentSequence.GetResult();
                }

                if (ignoreHigh && esValue > 0) {
                    result = (int)ESUtils.GetWithHigh((uint)result, esValue);
                }
            }

            return result;
        }

        /// <summary>
        /// Remaining seconds are all_time minus the elapsed timer. For example, all_time 2700 and
        /// timer 600 give 2100. The value is 0 with no lesson or when the lesson's group is not
        /// activeGroup, and it goes negative once the timer passes all_time.
        /// </summary>
        public string GetStringTimer() {
            float time = 0;
            if (_currentLesson != null)
                if (_currentLesson.group.GroupId == activeGroup?.GroupId)
                    time = _currentLesson.all_time - _currentLesson.timer;
            return SorobanUtility.FormatTime(time);
        }

        /// <summary>
        /// If this group's lesson is already running, only the student list is replaced and the
        /// panel reopens without Init, so the timer and collected stats are kept.
        /// </summary>
        public void StartLesson(Group group, List<Student> students)
        {
            if (IsLessonActive(group))
            {
                _students = students;
                Singleton<TProUIManager>.I.OpenPanel<GameSettingsPanel>(true);
                return;
            }
            LocalScanManager.Stop();
            LatestGroupId = group.GroupId;
            SetGroup(group);
            _students = students;
            _currentLesson.Start();
            Singleton<TProUIManager>.I.OpenPanel<GameSettingsPanel>(true).Init();
        }

        /// <summary>
        /// When isLogout is true, the save, the stats panel and the power-off steps are skipped,
        /// and only the state is cleared.
        /// </summary>
        public void EndLesson(bool isLogout = false)
        {
            if (!isLogout) {
                // The current example is saved before the stats panel is built from the lesson's
                // results.
                SaveCurrentExample();
                StatGamePanel panel = Singleton<TProUIManager>.I.OpenPanel<StatGamePanel>(true);
                panel.DestroyChilds();
                panel.Init(true, false);
                if (!DevConfig.IsTestMode) {
                    foreach (var student in _students) {
                        ESManager.I.PowerOff(student.Mac);
                    }
                }
            }
            if (_currentLesson != null) {
                _currentLesson.isActive = false;
                // These fields are cleared on the object itself, so any reference obtained earlier
                // through GetCurrentLesson also sees an inactive, zeroed lesson.
                _currentLesson.timer = _currentLesson.all_time = 0;
                _currentLesson = null;
            }
            _currentGame = null;
            _currentSequence = null;
        }

        internal ResultStore SaveStatForExample(ResultStore stat) {
            return _currentLesson?.SaveStatForExample(stat);
        }

        public void SaveCurrentExample() {
            DebugEx.Log("SaveCurrentExample", "LessonManager");
            _currentLesson?.SaveCurrentExample();
        }

        internal List<ResultStore> GetCurrentExampleStat() {
            return _currentLesson.GetCurrentExampleStat();
        }

        internal List<ResultStore> GetMergedStatForExample() {
            return _currentLesson.GetMergedStatForExample();
        }
        
        public List<ResultStore> GetLessonStats()
        {
            return _currentLesson.GetLessonStats();
        }

        public List<Student> GetStudents()
        {
            return _students;
        }

        /// <summary>
        /// The game is cached first so that the hash and result checks for incoming answers match
        /// this task; it is then sent to every pupil MAC.
        /// </summary>
        public void SendEATask(TaskGame game)
        {
            
            InitTaskGame(game);
            ESManager.I.SendEATask(game, GetMacs());
        }

        public void StopEATask()
        {
            ESManager.I.StopEATask(GetMacs());
        }

        public void InitTaskGame(TaskGame game)
        {
            _currentGame = game;
            // The sequence is taken once and cached. GetCurrentSeq, GetActions and CheckResult all
            // read this copy.
            _currentSequence = game.GetSequence();
            ErrorReporting.I.CheckSequence(_currentSequence);
            TestStepGameManager.SetMacs(GetMacs());
        }

        /// <summary>
        /// Returns false for a null group, when there is no lesson, when the lesson belongs to
        /// another group, or when the lesson is inactive.
        /// </summary>
        internal bool IsLessonActive(Group group) {
            if (group == null) {
                return false;
            }
            return _currentLesson?.group.GroupId == group.GroupId && _currentLesson.isActive;
        }

        internal bool IsActive() {
            return _currentLesson?.isActive == true;
        }

        internal GroupLesson GetCurrentLesson() {
            return _currentLesson;
        }

        internal void SetActiveGroup(Group group) {
            activeGroup = group;
        }

        /// <summary>
        /// Sets the timer so that exactly `minutes` remain, replacing the current remaining time
        /// rather than adding to it. For example, all_time 2700 and minutes 5 give timer 2400,
        /// leaving 300 s.
        /// </summary>
        internal void AddTimeToLesson(int minutes) {
            if (_currentLesson != null)
                _currentLesson.timer = _currentLesson.all_time - (minutes * 60);
        }

        internal GameSequence GetCurrentSeq() {
            return _currentSequence;
        }

        /// <summary>
        /// With ignoreHigh, the given result is also passed as esValue, so the expected answer is
        /// adjusted against it before the comparison. A result of 0 skips that adjustment.
        /// </summary>
        internal bool CheckResult(int result, int multIndex = -1, bool ignoreHigh = false) {
            if (_currentSequence != null) {
                return GetCurrentResult(multIndex, ignoreHigh, (uint)(ignoreHigh ? result : 0)) == result;
            }

            return false;
        }

        internal int GetActions() {
            if (_currentSequence != null) {
                if (_currentGame.gameType == GameType.Mult) {
                    // A Mult game counts each pair of operations as one action, so 6 operations
                    // give 3 actions.
                    return _currentSequence.operations.Length / 2;
                } else return _currentSequence.operations.Length;
            }
            return -1;
        }

        /// <summary>
        /// Returns an empty array when no students are set, so callers can iterate without a null
        /// check.
        /// </summary>
        internal string[] GetMacs() => _students?.Select(student => student.Mac).ToArray() ?? Array.Empty<string>();

        /// <summary>
        /// MACs that ESManager does not know are dropped from the list.
        /// </summary>
        public List<TorleLix> GetTorleLixs() => GetMacs().Select(x => ESManager.I.GetByMac(x)).Where(x => x != null).ToList();

        [CanBeNull]
        public TorleLix GetTorleLix(string mac) {
            return GetTorleLixs().Find(x => x.MAC == mac);
        }

        public bool InLesson(TorleLix torlelix) {
            return GetMacs().Contains(torlelix.MAC);
        }

        /// <summary>
        /// Keeps the running lesson if it belongs to this group. Otherwise it creates a new one
        /// whose length is lessonMinutes in seconds; for example, 40 minutes gives 2400.
        /// </summary>
        void SetGroup(Group group) {
            if (IsLessonActive(group))
                return;
            _currentLesson = new GroupLesson(group) { all_time = group.lessonMinutes * 60 };
        }

        void Update() {
            if (_currentLesson?.isActive == true) {
                // The timer grows only while the lesson is active and is not reset at all_time, so
                // the window check below repeats every frame after time is up.
                _currentLesson.timer += Time.deltaTime;

                // The continue window opens only while the UI canvas is enabled, and not again
                // while it, or the end-lesson confirmation that it opens, is on.
                if (_currentLesson.timer >= _currentLesson.all_time && Singleton<QuavivexAnimationHelper>.I.GetUICanvasEnabled()) {
                    if (!Singleton<TProUIManager>.I.GetWindow<LessonContinueWind>().leanWind.On && !Singleton<TProUIManager>.I.GetWindow<EndLessonWind>().leanWind.On)
                        Singleton<TProUIManager>.I.OpenWindow<LessonContinueWind>(true);
                }
            }
        }

        internal bool AnyTorleLixConnected() {
            return GetTorleLixs()?.Exists(x => x.IsConnected) == true;
        }

        /// <summary>
        /// Builds one ResultStore per selected test game whose device MAC belongs to a lesson
        /// pupil. Games with no matching pupil are skipped. A non-negative multIndex narrows the
        /// steps to that one mult step.
        /// </summary>
        internal void UpdateStatFromTaskGame(int multIndex = -1) {
            var selectedGames = TestStepGameManager.GetSelectedTestGames();
            var result = _currentGame.GetSequence().GetResult();
            foreach (var game in selectedGames) {
                var student = _students.Find(x => x.Mac == game.soroban.MAC);
                if (student != null) {
                    bool hint = game.wasHint;
                    var steps = game.GetSteps();
                    if (multIndex >= 0) {
                        steps = new List<GameStep>() { steps[multIndex] };
                    } 
                    // Each step's speed is its correct time cut to an int if positive, otherwise
                    // its step time, clamped to 0..time. For example, a correct time of 3.7 gives
                    // 3, and 0 with a time of 5 gives 5. The step values are summed.
                    var speeds = steps.ConvertAll(x => {
                        int res = 0;
                        float correctTime = x.GetCorrectTime();
                        if (correctTime > 0)
                            res = (int)correctTime;
                        else
                            res = x.time;
                        return Mathf.Clamp(res, 0, (int)x.time);
                    });
                    // The expected result is combined with the device's current value through
                    // GetWithoutHigh, and that value is both stored as the answer and checked.
                    var withoutHigh = (int)ESUtils.GetWithoutHigh((uint)result, (uint)game.CurrentValue);
                    bool isCorrect = CheckResult(withoutHigh, multIndex, true);
                    var stat = new ResultStore {
                        soroban = game.soroban,
                        student = student,
                        actions = _currentGame.gameType == GameType.Mult ? 1 : _currentGame.sequence.Length,
                        isCorrect = isCorrect && (!hint || _currentGame.inMind || _currentGame.gameType == GameType.Mult),
                        speed = speeds.Sum(),
                        answer = withoutHigh
                    };
                    // For games not in mind, each step becomes 1 or 0. The zeros are counted as
                    // mistakes, and isCorrect is overwritten to require every step correct,
                    // replacing the hint rule above. For example, [1,0,1] gives 1 mistake and an
                    // incorrect result.
                    if (!_currentGame.inMind) {

                        var stepsArr = steps.Select(x => x.GetCorrect() ? 1u : 0u).ToArray();
                        stat.mistakes = stepsArr.Count(x => x == 0);
                        stat.mistakesText = TestClass1Stats.GetMistakesString(stepsArr, _currentGame, multIndex);

                        stat.isCorrect = stepsArr.All(x => x == 1);
                    } else {
                        // In-mind games always set inMind. A wrong or hinted answer records
                        // exactly one mistake plus a per-step text.
                        if (stat.isCorrect && !hint) {
                            stat.inMind = true;
                            stat.inMindMistakes = 0;
                            stat.inMindMistakesText = string.Empty;
                        } else {
                            stat.inMind = true;
                            stat.inMindMistakes = 1;
                            stat.inMindMistakesText = ESUtils.GetInMindMistakesString(steps);
                        }
                    }
                    _currentLesson.AddToCurrentExample(stat);
                }
            }
        }

        internal void OnDigitsChanged(TorleLix soroban, int number) {
        }

        public void SetTestClassSummary(TorleLix soroban, Msg<TestClass1Summary> data) {
            // With no current game the hash check fails, so summaries are dropped until
            // InitTaskGame has run.
            if (!CheckHash(data.AppMsg.testHash)) {
                DebugEx.Log("Wrong hash:SetTestClassSummary", "LessonManager");
                return;
            }
            // The pupil's record for this example is found or created by MAC. The summary is
            // applied only once; later summaries for the same record are ignored.
            var stat = GetCurrentExampleStat().Find(s => s.student.Mac == soroban.MAC);
            if (stat == null) {
                stat = new ResultStore(soroban, TProApp.GetStudentByMac(soroban.MAC));
                _currentLesson.AddToCurrentExample(stat);
            }
            if (stat.testClassSummary == null) {
                stat.UpdateClassSummary(data.AppMsg);
            }
        }
        public void SetTestClassStat(TorleLix soroban, Msg<TestClass1Stats> data) {
            if (!CheckHash(data.AppMsg.testHash)) {
                DebugEx.Log("Wrong hash: SetTestClassStat", "LessonManager");
                return;
            }
            var stat = GetCurrentExampleStat().Find(s => s.student.Mac == soroban.MAC);
            if (stat == null) {
                stat = new ResultStore(soroban, TProApp.GetStudentByMac(soroban.MAC));
                _currentLesson.AddToCurrentExample(stat);
            }
            // Unlike the summary, stats are applied on every message, because they may arrive in
            // parts that UpdateClassStatistics merges.
            stat.UpdateClassStatistics(data.AppMsg, _currentGame);
        }

        /// <summary>
        /// Every online result event adds a new record without looking for an existing one for that
        /// student.
        /// </summary>
        internal void SetResultData(MelraRa.WebSocketApi.Types.ResultEvent result) {
            var stat = new ResultStore(result);
            _currentLesson.AddToCurrentExample(stat);
        }

        internal void SetStatTeacherData(MelraRa.WebSocketApi.Types.StatTeacherEvent @event) {
            
        }

        /// <summary>
        /// Returns false while no game is set.
        /// </summary>
        internal bool CheckHash(uint testHash) {
            return _currentGame?.testHash == testHash;
        }

        internal void CancelExample() {
            DebugEx.Log("CancelExample", "LessonManager");
            _currentLesson?.CancelExample();
        }
    }
}
