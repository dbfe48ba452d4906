/*
 * Lets the user pick a game type, topics, speed, hints and other options, then builds and opens a
 * game with them. ToggleGameMode shows the objects for the chosen game, rebuilds the speed list
 * and resets the topic selection. OnStart sets how many examples to run, and each StartNextExample
 * call requests one sequence: the Session sequence request for Ded, Add and Sub, or a locally
 * built one for Mult. InitTask then creates the task and opens GamePanel. Enhance mode keeps two
 * saved topic selections that ChangeMode swaps in and out. Init must run first, because it hooks
 * the topic groups to SetTopic and applies the default game.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Api;
using Api.Types;
using MelraRa;
using JetBrains.Annotations;
using Lean.Gui;
using NaughtyAttributes;
using TeacherPro.Panels;
using TMPro;
using Tymski;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils;
using ButtonList = System.Collections.Generic.List<TeacherPro.Panels.ResultStore>;
using ThemeButtonGroup = Panels.GameSettingsPanel.ThemeButtonGroup;
using TopicButton = Panels.GameSettingsPanel.TopicButton;

// ReSharper disable ForCanBeConvertedToForeach

namespace TeacherPro
{
    public class GameSettingsPanel : Panel
    {
        [SerializeField] private LeanButton goToStudentsBtn;

        public LeanButton startBtn;

        [SerializeField] private LeanToggle soroToggle;
        [SerializeField] private GamePanelType[] games;
        [SerializeField] private GameObject[] _settings;
        [SerializeField] private IntValidator _numValidator;
        [SerializeField] private GameObject tipBtn;

        [Header("Settings")] public TMP_InputField countInputField;
        public Dropdown speedDropdown;
        public Dropdown hintDropdown;
        public Dropdown capacityDropdown;
        public Dropdown opnumDropdown;
        public Dropdown typeDropdown;
        public Dropdown optypeDropdown;
        public LeanToggle inStringToggle;
        public LeanToggle isTournamentToggle;
        public TMP_InputField tournamentExamplesNumDropdown;
        public LeanToggle enhanceToggle;
        public bool isTournamentMode = false;
        public int totalExamples = 0;
        public int currentExampleIndex = 0;
        
        GamePanelType _currentGame;
        [SerializeField] private GameType defaultGameType = GameType.Ded;
        public GameType currentGameType = GameType.Ded;
        
        private List<TopicButton> _generalTopics;
        private List<TopicButton> _enhanceTopics;
        
        private bool _enhanceMode;

        public ThemeButtonGroup[] _themeButtonsGroups;
        /// <summary>
        /// Kept in descending order; the dropdown shows the list sorted descending, so a dropdown
        /// index means a position in that sorted list, e.g. index 11 is 1.
        /// </summary>
        private readonly float[] defaultSpeeds = new[]
            {10, 7, 5, 4, 3, 2.5f, 2, 1.8f, 1.6f, 1.4f, 1.2f, 1, 0.9f, 0.8f, 0.7f, 0.6f, 0.5f, 0.4f, 0.3f};

        /// <summary>
        /// Merged into the Mult list only. The union sorted descending gives 40, 30, 20, 10 … 0.3,
        /// 0, which is 23 entries, so the same index points at a different speed than in the
        /// 19-entry default list.
        /// </summary>
        private readonly float[] extraMultSpeeds = new float[] {40, 30, 20, 0};

        /// <summary>
        /// This and multSpeed are dropdown indices, not speeds: 4 is 3 in the default list, and
        /// multSpeed 3 is 10 in the Mult list.
        /// </summary>
        private int defaultSpeed = 4;
        public List<ButtonList> tournamentStats = new List<ButtonList>();

        public int Actions => UIEx.GetInt(countInputField);

        public float Speed => UIEx.SelectedFloat(speedDropdown);
        public int Capacity => UIEx.SelectedInt(capacityDropdown);


        private int multSpeed = 3;

        /// <summary>
        /// Set in the Mult branch of RequestSequence and read by InitTask to set the topic of the
        /// multiplication command.
        /// </summary>
        private int[] _currentFactors;
        /// <summary>
        /// Built in OnSequenceLoaded and sent by StartWSSeq; it stays null until the first server
        /// sequence has loaded.
        /// </summary>
        private Api.GenSeqCustomCmd currentCmd;

        /// <summary>
        /// The three fields below are kept for UpdateSpeed and Restart; InitTask overwrites the two
        /// sequences on every launch.
        /// </summary>
        private GameType _prevGameType;
        private SequenceResponse _prevSequenceResponse;
        private GameSequence _prevMultSequence;

        /// <summary>
        /// Joins the topics of the selected buttons in all active groups, each followed by a space,
        /// so topics "a" and "b" give "a b ". At least one group must be active, because Aggregate
        /// without a seed throws InvalidOperationException on an empty sequence.
        /// </summary>
        public string GetThemeString()
        {
            List<TopicButton> selectedButtons = _themeButtonsGroups.Where(group => group.gameObject.activeSelf)
                .Select(group => group.GetSelectedButtons())
                .Aggregate((buttons, topicButtons) => buttons.Concat(topicButtons).ToList());
            
            StringBuilder sb = new StringBuilder();
            foreach (var btn in selectedButtons)
            {
                sb.Append(btn.topic);
                sb.Append(' ');
            }

            return sb.ToString();
        }
        
        public void ToggleGameMode(string type)
        {
            // Enum.TryParse is case-sensitive here and also accepts numeric strings.
            if (!Enum.TryParse(type, out GameType gameType)) throw new ArgumentException("Unknown game type", nameof(type));
            
            // Must be set before UpdateSpeed below, which reads the previous type to save the Mult
            // speed index.
            _prevGameType = currentGameType;
            currentGameType = gameType;
            
            MelraRa.Utils.ForEachEx.ForEach(games, panelType => panelType.HideAll());
            // First throws if no entry in games matches the type.
            _currentGame = games.First(panelType => panelType.gameType == gameType);
            _currentGame.ShowAll();

            // The shared setting objects are shown only when the chosen game lists none of its
            // own; null entries in its own list are skipped.
            foreach (var g in _settings)
            {
                g.SetActive(_currentGame.settings.Length == 0);
            }

            foreach (var g in _currentGame.settings)
            {
                if (g != null) g.SetActive(true);
            }

            // Leaves enhance mode on every game switch, restoring the general selection if enhance
            // mode was on.
            ChangeMode(false);

            UpdateSpeed(gameType);
            
            InitThemes(false);
        }

        /// <summary>
        /// Swaps the two saved selections only when the mode actually changes. Entering enhance
        /// mode saves the current selection as general and restores the enhance one; leaving does
        /// the reverse. The first swap restores a null list, which SetThemes treats as all off. The
        /// selection is read from every group, but SetThemes only touches the active ones.
        /// </summary>
        public void ChangeMode(bool value)
        {
            var hasChanged = _enhanceMode != value;
            _enhanceMode = value;

            var selectedButtonsList = _themeButtonsGroups
                .Select(group => group.GetSelectedButtons())
                .Aggregate((buttons, topicButtons) => buttons.Concat(topicButtons).ToList());

            if (value)
            {
                if (hasChanged)
                {
                    _generalTopics = selectedButtonsList;
                    SetThemes(_enhanceTopics);
                }
            }
            else
            {
                if (hasChanged)
                {
                    _enhanceTopics = selectedButtonsList;
                    SetThemes(_generalTopics);
                }
            }
        }

        /// <summary>
        /// Clears all toggles when reset is requested or when the active group has level 0
        /// selected. With no active group, the null-conditional yields null, which does not equal
        /// 0, so nothing is cleared unless reset is true.
        /// </summary>
        public void InitThemes(bool reset)
        {
            var activeGroup = Array.Find(_themeButtonsGroups, group => group.gameObject.activeSelf);
            var multGroup = Array.Find(_themeButtonsGroups, group => group.themeType == ThemeType.Mult );
            if (reset || activeGroup?.GetSelectedLevel() == 0)
            {
                SetThemes(new List<TopicButton>());
            }
        }
        
        /// <summary>
        /// Restores the default values: 3 actions, first entry in each dropdown, toggles off. The
        /// two saved topic lists are cleared in place, so they stay non-null, which matters to
        /// GetTopicIds.
        /// </summary>
        public void ResetSettings()
        {
            InitThemes(true);

            countInputField.text = "3";
            capacityDropdown.value = 0;
            opnumDropdown.value = 0;
            typeDropdown.value = 0;
            optypeDropdown.value = 0;
            inStringToggle.On = false;
            enhanceToggle.On = false;

            _generalTopics?.Clear();
            _enhanceTopics?.Clear();

            soroToggle.TurnOff();
            isTournamentToggle.On = false;
            isSoroToggleOn = false;

            // The second block of assignments overwrites the first, so the values applied are 2
            // actions, type index 0, in-string off, speed index 11 and hint index 1, with only the
            // first level of the first group selected.
            if(DevConfig.UseTestGameSettings)
            {
                SetThemes(new List<TopicButton> { _themeButtonsGroups[0].levels[0] });

                string act = "2";
                int ctype = 1;
                bool sotype = true;
                int speedD = 5;
                int hintD = hintDropdown.value;

                act = "2";
                ctype = 0;
                sotype = false;
                speedD = 11;
                hintD = 1;

                countInputField.text = act;
                inStringToggle.On = sotype;
                typeDropdown.value = ctype;
                speedDropdown.value = speedD;
                hintDropdown.value = hintD;
            }
        }

        internal void UpdateSpeed(GameType gameType)
        {
            // The Mult and non-Mult lists each keep their own remembered index. Leaving Mult
            // stores the current index in multSpeed, and entering Mult stores it in defaultSpeed,
            // before the list is swapped and the remembered index for the new list is applied.
            if (_prevGameType == GameType.Mult) multSpeed = speedDropdown.value;
            if (gameType == GameType.Mult) defaultSpeed = speedDropdown.value;

            var speeds = gameType == GameType.Mult ? extraMultSpeeds.Union(defaultSpeeds).ToArray() : defaultSpeeds;
            var values = speeds.OrderByDescending(x => x).Select(x => x.ToString(CultureInfo.InvariantCulture))
                .ToList();

            speedDropdown.ClearOptions();
            speedDropdown.AddOptions(values);
            speedDropdown.value = gameType == GameType.Mult ? multSpeed : defaultSpeed;
            // Mult accepts a single action, while the other games need at least two.
            _numValidator.minValue = gameType == GameType.Mult ? 1 : 2;
        }

        public void ChangeTipVisibility()
        {
            // The tip is shown only for type index 0, the first option added in OnLanguageChange.
            tipBtn.SetActive(typeDropdown.value == 0);
        }

        public void ShowTip()
        {
            Singleton<PopupController>.I.Show(Session.GetLanguageString("FeedCatTipText", ""), 1.5f);
        }

        /// <summary>
        /// Each level in every group active in the hierarchy is switched on exactly when an equal
        /// button is in the list; null switches all of them off. Inactive groups keep their state.
        /// </summary>
        internal void SetThemes([CanBeNull] List<TopicButton> buttons)
        {
            foreach (var themeButtonsGroup in _themeButtonsGroups)
            {
                if (themeButtonsGroup.gameObject.activeInHierarchy)
                {
                    foreach (var level in themeButtonsGroup.levels)
                    {
                        if (buttons != null)
                            level.toggle.On = buttons
                                .Exists(button => button.Equals(level));
                        else
                            level.toggle.On = false;
                    }
                }
            }
        }

        private void RequestSequence()
        {
            int actionCount;
            // A count that does not parse falls back to 3.
            if (!int.TryParse(countInputField.text, out actionCount))
                actionCount = 3;

            switch (currentGameType)
            {
                case GameType.Ded:
                case GameType.Add:
                case GameType.Sub:
                    var themes = GetTopicIds();
                    // The dropdown index is shifted by one before the cast, so index 0 maps to
                    // enum value 1.
                    var capacity = (Capacity) (capacityDropdown.value + 1);
                    var opNum = SorobanUtility.OpnumToString(UIEx.SelectedInt(opnumDropdown));
                    
                    string optype;
                    // This index-to-string mapping follows the option order set in
                    // OnLanguageChange.
                    if (optypeDropdown.value == 0)
                        optype = "no";
                    else if(optypeDropdown.value == 1)
                        optype = "symmetry";
                    else
                        optype = "rounding";

                    var curGame = SorobanGameSettings.GetOldHomeworkType(currentGameType);
                    
                    // Asynchronous; OnSequenceLoaded continues the launch when the response
                    // arrives.
                    Singleton<Session>.I.RequestSorobanSequence(themes, curGame, actionCount,
                        capacity, optype, opNum, false, OnSequenceLoaded);
                    break;
                // Built locally and passed straight on, with no server call. Any game type not
                // listed in this switch requests nothing, so no game opens.
                case GameType.Mult:
                    var factors = GetFactors();
                    var mult = capacityDropdown.value + 1;
                    _currentFactors = factors;
                    OnMultiplicationLoaded(SorobanUtility.GetMultSeq(factors, mult, actionCount));
                    break;
            }
        }

        /// <summary>
        /// Wraps the response as "abacus x factor" text, e.g. abacus 3 and factor 7 give "3x7".
        /// </summary>
        private void OnMultiplicationLoaded(SequenceMultiplyResponse response)
        {
            var seq = new GameSequence(string.Format("{0}x{1}", response.abacus, response.factor));
            OnMultiplicationLoaded(seq);
        }
        
        private void OnMultiplicationLoaded(GameSequence seq)
        {
            InitTask(null, seq);
        }
        
        /// <summary>
        /// Stores the command for StartWSSeq before opening the game with the server sequence.
        /// </summary>
        private void OnSequenceLoaded([CanBeNull] SequenceResponse sequenceResponse)
        {
            DebugEx.Assert(sequenceResponse != null, "sequenceResponse != null");
            
            currentCmd = new Api.GenSeqCustomCmd
            {
                sequence = sequenceResponse.sequence,
                speed = UIEx.SelectedFloat(speedDropdown),
                time_hint = UIEx.SelectedFloat(hintDropdown),
                count_type = typeDropdown.value,
                game = SeqCmdBase.GetGameInt(currentGameType)
            };

            InitTask(sequenceResponse, null);
        }

        /// <summary>
        /// Saves its inputs so Restart can replay the same sequence without a new request. Speed
        /// and hint are converted from seconds to milliseconds, e.g. 1.2 becomes 1200, and type
        /// index 1 sets the flag passed after the in-string toggle.
        /// </summary>
        private void InitTask([CanBeNull] SequenceResponse sequenceResponse, GameSequence multSequence = null, bool restart = false)
        {
            this._prevSequenceResponse = sequenceResponse;
            this._prevMultSequence = multSequence;
            
            var task = Singleton<ESInput>.I.CreateTask(currentGameType, 4f,
                UIEx.SelectedFloat(speedDropdown) * 1000,
                UIEx.SelectedFloat(hintDropdown) * 1000,
                inStringToggle.On,
                typeDropdown.value == 1,
                sequenceResponse,
                multSequence
            );

            GenSeqCustomCmdMult seqMult = null;
            // A null response means the Mult path, which needs its own command built from the
            // current factors.
            if (sequenceResponse == null)
            {
                seqMult = new GenSeqCustomCmdMult()
                {
                    speed = UIEx.SelectedFloat(speedDropdown)
                };
                seqMult.SetTopic(GameType.Mult, _currentFactors);
                // A speed of 0, which only the Mult list offers, gets no hint time.
                seqMult.time_hint = seqMult.speed > 0 ? UIEx.SelectedFloat(hintDropdown) : 0;
                seqMult.count_type = typeDropdown.value;
                
                DebugEx.Log("InitTask sequenceResponse == null");
            }

            DebugEx.LogObject(task);
            
            GamePanel gamePanel = Singleton<TProUIManager>.I.OpenPanel<GamePanel>();

            // seqMult is null for server sequences.
            gamePanel.InitGame(task, seqMult);
        }

        /// <summary>
        /// Sends the command from the last server sequence; Mult launches do not update it.
        /// </summary>
        public void StartWSSeq()
        {
            Api.UtilsApi.wsApi.SequenceCmd(currentCmd);
        }

        /// <summary>
        /// Hooks the buttons and the language event once per component lifetime.
        /// </summary>
        private void Start()
        {

            goToStudentsBtn.OnClick.AddListener(() =>
            {
                Singleton<TProUIManager>.I.OpenPanel<PreGamePanel>();
            });

            startBtn.OnClick.AddListener(CheckFoodAndStart);

            Session.OnLanguageChange += OnLanguageChange;
        }

        private bool isSoroToggleOn = false;

        public void TurnOffSoroToggle()
        {
            if (isSoroToggleOn)
            {
                ToggleSoro();
            }
        }
        public void ToggleSoro() { }

        /// <summary>
        /// Keeps isSoroToggleOn in step with the soro toggle, and switches tournament off whenever
        /// it turns on.
        /// </summary>
        private void ToggleFeedingSoro()
        {
            isSoroToggleOn = !isSoroToggleOn;
            if (isSoroToggleOn)
            {
                soroToggle.TurnOn();
                isTournamentToggle.TurnOff();
            }
            else
            {
                soroToggle.TurnOff();
            }
        }

        private void CheckFoodAndStart()
        {
        }

        /// <summary>
        /// Nothing starts without at least one topic id. A tournament count that fails to parse
        /// becomes 0, then Mathf.Max raises it to 1, so "5" runs five examples and "" runs one.
        /// </summary>
        public void OnStart()
        {
            _numValidator.Validate();

            // GetTopicIds calls ChangeMode, so it also reads the current selection.
            if (GetTopicIds().Length != 0)
            {
                isTournamentMode = isTournamentToggle.On;
                totalExamples = 1;
                if (isTournamentMode == true)
                {
                    int.TryParse(tournamentExamplesNumDropdown.text, out totalExamples);
                    totalExamples = Mathf.Max(1, totalExamples);
                }
                currentExampleIndex = 0;
                StartNextExample();
            }
        }

        /// <summary>
        /// Each call increments the index and requests one sequence, until the count is used up;
        /// then the statistics panel opens. With totalExamples 3, calls one to three launch games
        /// and the fourth shows the stats.
        /// </summary>
        public void StartNextExample()
        {
            if (currentExampleIndex < totalExamples)
            {
                currentExampleIndex++;
                this.RequestSequence();
            }
            else
            {
                var statGamePanel = Singleton<TProUIManager>.I.OpenPanel<StatGamePanel>();
                statGamePanel.Init(true, false);
            }
        }

        /// <summary>
        /// Reuses the saved sequence, so no new request is sent and currentCmd is not rebuilt.
        /// </summary>
        public void Restart()
        {
            InitTask(_prevSequenceResponse, _prevMultSequence, true);
        }

        /// <summary>
        /// Reads the selected levels of the first active group; First throws when no group is
        /// active.
        /// </summary>
        private int[] GetFactors()
        {
            return _themeButtonsGroups.First(group => group.gameObject.activeSelf).GetSelectedLevels();
        }

        /// <summary>
        /// The enhance ids are taken as a lazy query over whatever list _enhanceTopics holds at
        /// this point. Calling ChangeMode with the current mode changes no state.
        /// </summary>
        internal int[] GetTopicIds()
        {
            var enhancedTopicIds = _enhanceTopics?.Select(button => button.topic_id);
            int[] topicId;
            
            if (_enhanceMode)
            {
                ChangeMode(true);
                topicId = new[] {_generalTopics.Select(button => button.topic_id).Last()};
            } 
            else
            {
                ChangeMode(false);
                topicId = new[] {GetTopicId()};
            }

            // Once _enhanceTopics is non-null, including after ResetSettings has emptied it, this
            // branch always returns. Union drops duplicates, so enhance ids {5, 6} with topic id 7
            // give {5, 6, 7}, and an empty list gives just {7}.
            if (enhancedTopicIds != null)
                return enhancedTopicIds.Union(topicId).ToArray();

            // Otherwise all selected ids of the active groups are merged, with 12 subtracted for
            // the two Flash types, e.g. 20 becomes 8.
            return _themeButtonsGroups
                .Where(group => group.gameObject.activeSelf)
                .Select(group => group.GetSelectedButtons().Select(x => currentGameType == GameType.Flash || currentGameType == GameType.FlashMinus
                    ? x.topic_id - 12
                    : x.topic_id))
                .Aggregate((x, y) => x.Union(y))
                .ToArray();
        }

        /// <summary>
        /// Uses the last active group with a level above 0. If there is none, it uses the first
        /// active group with level 2, so a group short name N with level 3 gives "N3".
        /// </summary>
        private string GetTopic()
        {
            var selectedThemeGroup = _themeButtonsGroups.First(group => group.gameObject.activeSelf);
            var topicGroup = _themeButtonsGroups.Where(group => group.gameObject.activeSelf)
                .Where(group => group.GetSelectedLevel() > 0).LastOrDefault();

            var level = 2;
            if (topicGroup == null)
                topicGroup = selectedThemeGroup;
            else
                level = topicGroup.GetSelectedLevel();
            
            return topicGroup.ThemeShortName + level;
        }

        /// <summary>
        /// Every game type except Ded subtracts 12 from the looked-up id, e.g. 30 becomes 18.
        /// </summary>
        private int GetTopicId()
        {
            var topicId = AccessStatus.GetOldTopic(GetTopic());
            if (currentGameType == GameType.Ded)
                return topicId;

            return topicId - 12;
        }

        /// <summary>
        /// The groups are hooked to SetTopic only on the first call, but every call applies the
        /// default game, resets the settings and reloads the localized options. ToggleGameMode runs
        /// before ResetSettings so that the speed list already matches when its index is set.
        /// </summary>
        public void Init()
        {
            if (!isInit)
            {
                foreach (var group in _themeButtonsGroups)
                {
                    group.Init(SetTopic);
                }
            }
            ToggleGameMode(defaultGameType.ToString());
            ResetSettings();
            OnLanguageChange();
            
            isInit = true;
        }
        
        bool isInit = false;

        /// <summary>
        /// ClearOptions loses the selection, so each index is saved and restored. The option order
        /// defines what index 0, 1 and 2 mean in RequestSequence, InitTask and ChangeTipVisibility.
        /// </summary>
        private void OnLanguageChange()
        {
            var val = typeDropdown.value;
            typeDropdown.ClearOptions();
            typeDropdown.AddOptions(new List<String>
            {
                Session.GetLanguageString("Eabacus", ""),
                Session.GetLanguageString("Brain", ""),
            });
            typeDropdown.value = val;

            var val2 = optypeDropdown.value;
            optypeDropdown.ClearOptions();
            optypeDropdown.AddOptions(new List<String>
            {
                Session.GetLanguageString("WithoutOptionsText", ""),
                Session.GetLanguageString("SymmetryToggleText", ""),
                Session.GetLanguageString("RoundingToggleText", ""),
            });
            optypeDropdown.value = val2;
        }

        /// <summary>
        /// Selection is cumulative in array order: groups before the clicked one are set to their
        /// maximum, the clicked one gets the button, and later ones are cleared. For groups A, B
        /// and C, a click in B fills A, sets B and clears C. Clicks are ignored in enhance mode.
        /// </summary>
        private void SetTopic(ThemeButtonGroup themeGroup, TopicButton topicButton)
        {
            if (_enhanceMode) return;

            var beforeClickedGroup = true;
            foreach (var group in _themeButtonsGroups)
            {
                if (group == themeGroup)
                {
                    group.SetTopic(topicButton);
                    beforeClickedGroup = false;
                    continue;
                }

                if (beforeClickedGroup)
                    group.SetMaxTopic();
                else
                    group.ClearTopic();
            }
        }
    }

    /// <summary>
    /// Pairs a game type with the objects shown for it; ShowAll and HideAll switch only panels, and
    /// ToggleGameMode handles settings.
    /// </summary>
    [Serializable]
    class GamePanelType
    {
        public GameType gameType;
        public GameObject[] panels;
        public GameObject[] settings;

        public void ShowAll()
        {
            foreach (var panel in panels)
            {
                panel.SetActive(true);
            }
        }

        public void HideAll()
        {
            foreach (var panel in panels)
            {
                panel.SetActive(false);
            }
        }
    }

    [Serializable]
    class ThemeButton : MonoBehaviour
    {

    }

    [Serializable]
    class ThemeButtons
    {
        public ThemeType theme;
        public ThemeButtons buttons;
    }
}
