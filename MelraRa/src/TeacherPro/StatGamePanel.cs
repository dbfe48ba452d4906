/*
 * Shows per-student results after a game or at the end of a lesson, or a per-round summary after a
 * tournament. Open subscribes to battery and Wi-Fi reports and builds the rows through UpdateView.
 * Close destroys the rows and unsubscribes. Init must run with the right flags, because it picks
 * the headers and button groups and the data source UpdateView reads. ShowTournamentStats turns
 * the settings panel's tournament results into numbered rows and then empties that source.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using TeacherPro.Pages;
using TeacherPro.Lessons;
using TeacherPro.Panels;
using TeacherPro.UIPrefabs;

using Lean.Gui;
using Utils;
using MelraRa;

namespace TeacherPro
{
    public class StatGamePanel : Panel
    {
        public TaskGame currentGame;
        /// <summary>
        /// Decides whether UpdateView reads lesson stats or merged example stats, whether
        /// DestroyChilds saves the current example, and which flag Filled rows receive.
        /// </summary>
        public bool IsEndLesson { get; set; }
        [SerializeField]
        UIResultStore prefabStat;
        [SerializeField]
        UITournamentResultStore prefabTournamentStat;
        [SerializeField]
        GameObject header;
        [SerializeField]
        GameObject tournamentHeader;
        public Transform content;
        [SerializeField]
        LeanButton endLessonBtn;
        [SerializeField]
        LeanButton goBackToStudBtn;
        [SerializeField]
        LeanButton startAgainBtn;
        [SerializeField]
        LeanButton backButton;

        [SerializeField]
        GameObject endSequenceUi;
        [SerializeField]
        GameObject endLessonUi;
        [SerializeField]
        GameObject catFeedingStatUi;

        [SerializeField]
        GameObject startAgainButtonPanel;

        /// <summary>
        /// Tracks every row this panel has instantiated, so DestroyChilds can remove them and
        /// AddOrUpdateItem can find a student's existing row.
        /// </summary>
        [SerializeField] List<UIResultStore> uiStats = new List<UIResultStore>();
        [SerializeField] List<UITournamentResultStore> uiTournamentStats = new List<UITournamentResultStore>();

        bool resetCatFeedingOnClose = false;

        public override void Open()
        {
            base.Open();
            // Pairs with the unsubscription in Close, so battery and Wi-Fi updates only reach rows
            // while the panel is shown.
            ESManager.I.OnGetBatteryAndWiFi += BatteryAndWiFiCallback;
            UpdateView();
        }

        public void Restart()
        {
            Singleton<TProUIManager>.I.GetPanel<GameSettingsPanel>().Restart();
        }

        public override void Close()
        {
            // Teardown runs only while the object is active, so closing an already hidden panel
            // neither destroys rows again nor saves the example again.
            if (gameObject.activeSelf)
            {
                DestroyChilds();
                ESManager.I.OnGetBatteryAndWiFi -= BatteryAndWiFiCallback;
            }

            base.Close();
        }

        public void BatteryAndWiFiCallback(TorleLix torlelix, byte batteryLevel, sbyte wifiLevel)
        {
            // Rows with no result or no MAC are skipped; every row whose MAC equals the device's
            // MAC receives the levels.
            foreach (UIResultStore statUi in uiStats)
                if (statUi._result != null && statUi._result.MAC != null && statUi._result.MAC == torlelix.MAC)
                {
                    statUi.SetBatteryAndWiFiCallback(batteryLevel, wifiLevel);
                }
        }

        public void SetGame(TaskGame game)
        {
            currentGame = game;
        }

        public void Init(bool isEndLesson = false, bool isEndTournament = false)
        {
            header.SetActive(!isEndTournament);
            tournamentHeader.SetActive(isEndTournament);
            // The flags are set before UpdateView runs, so the row data comes from the source that
            // matches this mode.
            IsEndLesson = isEndLesson;
            resetCatFeedingOnClose = isEndLesson;
            endLessonUi.SetActive(isEndLesson);
            catFeedingStatUi.SetActive(isEndLesson);
            endSequenceUi.SetActive(!isEndLesson);
            startAgainButtonPanel.SetActive(!isEndLesson);
            if (isEndLesson)
                UpdateView();
            // With isEndTournament true, ShowTournamentStats runs last and replaces any student
            // rows with tournament rows, unless there are no tournament results.
            if (isEndTournament)
                ShowTournamentStats();
        }

        public void DestroyChilds()
        {
            foreach (UIResultStore prefab in uiStats)
            {
                Destroy(prefab.gameObject);
            }
            foreach (UITournamentResultStore prefab in uiTournamentStats)
            {
                Destroy(prefab.gameObject);
            }

            uiStats = new List<UIResultStore>();
            uiTournamentStats = new List<UITournamentResultStore>();

            // Outside end-of-lesson mode, each teardown asks LessonManager to save the current
            // example; this includes the teardown inside ShowTournamentStats.
            if (!IsEndLesson)
                Singleton<LessonManager>.I.SaveCurrentExample();
        }

        void AddOrUpdateItem(ResultStore stat)
        {
            // Rows are matched by the user id in their stored result, so repeated calls for one
            // student refresh a single row instead of adding duplicates.
            UIResultStore result = uiStats.Find(x => x._result.user_id == stat.user_id);
            if (result == null)
            {
                result = Instantiate(prefabStat, content);
                uiStats.Add(result);
                Utils.DebugEx.Log(
                    (string.Format("Add stat for user {0} {1}.", stat.user_id, stat.type)).AddColorTag(Colors.DarkGreen, true),
                    "Stat");
            }
            else
            {
                Utils.DebugEx.Log(
                    (string.Format("Update stat for user {0} {1}.", stat.user_id, stat.type)).AddColorTag(Colors.DarkGreen, true),
                    "Stat");
            }
            // Filled results get full data along with the end-lesson flag; any other type, such as
            // the Empty placeholder built in UpdateView, goes through SetValues.
            if (stat.type == StatType.Filled) result.SetData(stat, IsEndLesson);
            else result.SetValues(stat);

            // The sort runs after every single add or update, so the order and numbers stay
            // correct even while UpdateView is partway through its loop.
            SortBySpeed();
        }

        void AddTournamentItem(int num, TournamentResultStore stat)
        {
            // Tournament rows are never reused; the caller clears the old rows first and passes
            // the display number.
            UITournamentResultStore result = Instantiate(prefabTournamentStat, content);
            uiTournamentStats.Add(result);
            Utils.DebugEx.Log(
                (string.Format("Add stat for tournament {0} {1}. Correct answers: {2}", stat.gameType, stat.theme, stat.correctAnswers)).AddColorTag(Colors.DarkGreen, true),
                "Stat");

            result.SetData(num, stat);
        }

        void Start()
        {
            endLessonBtn.OnClick.AddListener(() =>
            {
                Singleton<TProUIManager>.I
                    .OpenWindow<EndLessonWind>(true);
            });

            goBackToStudBtn.OnClick.AddListener(() =>
            {
                Singleton<TProUIManager>.I
                    .OpenPanel<PreGamePanel>(true);
            });

            startAgainBtn.OnClick.AddListener(() =>
            {
                Singleton<TProUIManager>.I
                    .OpenPanel<GameSettingsPanel>(true);
            });

            backButton.OnClick.AddListener(() =>
            {
                Singleton<TProUIManager>.I
                    .OpenPage<MenuPage>(true);

                Singleton<TProUIManager>.I
                    .OpenPanel<GroupsPanel>(true);
            });
        }

        void Update()
        {
        }

        void SortBySpeed()
        {
            // Rows sort with colored rows first, then correct answers, then fewer mistakes, then
            // lower speed. A speed of 0 counts as double.MaxValue and a null speed counts as 0.
            // For example, speeds null, 2.5 and 0 sort in that order.
            var stats = uiStats
                .OrderByDescending(x => x.colored)
                .ThenByDescending(x => x._result.isCorrect)
                .ThenBy(x => x._result.mistakes)
                .ThenBy(x => { return x._result.speed == 0 ? double.MaxValue : x._result.speed ?? 0; });

            int num = 0;
            foreach (UIResultStore pref in stats)
            {
                // The numbers run from 1 in sorted order, and moving each row to the last sibling
                // in turn leaves the children in that same order on screen.
                pref.SetNum(++num);
                pref.transform.SetAsLastSibling();
            }
        }

        internal void UpdateView()
        {
            var students = Singleton<LessonManager>.I.GetStudents();
            Dictionary<int, ResultStore> stats;
            // ToDictionary throws if two stats share a user_id, so each source must hold at most
            // one entry per user.
            if (IsEndLesson == true)
                stats = Singleton<LessonManager>.I.GetLessonStats().ToDictionary(x => x.user_id);
            else
                stats = Singleton<LessonManager>.I.GetMergedStatForExample().ToDictionary(x => x.user_id);

            foreach (var stud in students)
            {
                // Stats for users who are not in the student list are ignored. A listed student
                // with no stats still gets a row, made from an Empty placeholder that carries the
                // student.
                if (stats.TryGetValue(stud.UserId, out var stat))
                {
                    AddOrUpdateItem(stat);
                }
                else
                {
                    AddOrUpdateItem(new ResultStore { student = stud, type = StatType.Empty });
                }              
            }
        }

        internal void ShowTournamentStats()
        {
            var settingsPanel = Singleton<TProUIManager>.I.GetPanel<GameSettingsPanel>();
            // With no tournament results the method returns early and leaves the current rows as
            // they are.
            if (settingsPanel.tournamentStats == null || settingsPanel.tournamentStats.Count == 0)
                return;

            var gameType = settingsPanel.currentGameType;

            List<TournamentResultStore> stats = new List<TournamentResultStore>();
            // Each entry holds one round's per-student results; the round's score is the number of
            // entries whose isCorrect is true.
            foreach (var stat in settingsPanel.tournamentStats)
            {
                int correctAnswers = 0;
                foreach (var stud in stat)
                {
                    if (stud.isCorrect)
                        correctAnswers++;
                }

                string game = string.Empty;
                // The game name comes from the settings panel's current game type, so it is the
                // same for every round. Types not listed here leave the name empty.
                switch (gameType)
                {
                    case GameType.Ded:
                        game = Session.GetLanguageString("MiniGameName0");
                        break;
                    case GameType.Flash:
                        game = Session.GetLanguageString("MiniGameName1");
                        break;
                    case GameType.FlashMinus:
                        game = Session.GetLanguageString("MiniGameName2");
                        break;
                    case GameType.Mult:
                        game = Session.GetLanguageString("MiniGameName4");
                        break;
                    case GameType.Master:
                        game = Session.GetLanguageString("MasterAbacusText");
                        break;
                    case GameType.Sensei:
                        game = Session.GetLanguageString("SenseiText");
                        break;
                    default:
                        break;
                }

                // Theme, capacity, actions and speed are read from the settings panel for every
                // round, so only the correct-answer count differs between rows.
                TournamentResultStore res = new TournamentResultStore(game,
                                                                      settingsPanel.GetThemeString(),
                                                                      settingsPanel.Capacity,
                                                                      settingsPanel.Actions,
                                                                      settingsPanel.Speed,
                                                                      correctAnswers);

                stats.Add(res);
            }

            // Rows are cleared only after all summaries are built; outside end-of-lesson mode this
            // also saves the current example.
            DestroyChilds();

            int num = 0;
            foreach (var stat in stats)
            {
                num++;
                AddTournamentItem(num, stat);
            }

            // Clearing the source means a later call returns early until new tournament results
            // are added.
            settingsPanel.tournamentStats.Clear();
        }
    }
}
