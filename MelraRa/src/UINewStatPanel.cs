/*
 * Shows a player's results for one digit count and one game type, picked with the digit and type
 * toggles. When the new API is on or the mode is Homework, the panel keeps its own filter state
 * and redraws through UpdateView. UpdateView picks either a per-day view of StatItem records or a
 * homework view of Statistic records grouped by e-abacus use and simulator flag. Otherwise each
 * toggle press is forwarded to _uIChooseButton and _uIDisplayData redraws itself. One Init
 * overload takes StatItem records and the other merges two Statistic lists for a chosen day, while
 * homework mode loads statistics through Api.UserApi.GetStat, whose callback redraws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Api.Types;
using UnityEngine;
using UnityEngine.UI;

public class UINewStatPanel : MonoBehaviour
{
    public GameObject olympicsBtn;
    public GameObject arBtn;
    public UIChooseButton _uIChooseButton;
    public School.Mode mode;
    public GameModeToggle[] gameModeToggles;
    public Toggle[] digitsToggles;
    public UIDisplayData _uIDisplayData;
    /// <summary>
    /// Digit count used as a filter; digit toggle i stands for width i + 1.
    /// </summary>
    private int _activeDigits = 1;
    /// <summary>
    /// Filters Statistic records by HomeworkType, while _activeType holds the matching StatItem
    /// game type used by the day view and the old path.
    /// </summary>
    private GameType _activeHomeworkType = GameType.Ded;
    private List<Api.Types.Statistic> _statistics;
    private List<StatItem> _byDates;
    private GameType _activeType;
    private DateTime _selectedDateTime;

    public void PressedDigitToggle(int digits)
    {
        if (Session.IsNewApi || mode == School.Mode.Homework)
        {
            _activeDigits = digits;
            UpdateView();
        }
        else
        {
            _uIChooseButton.PressedDigitToggle(digits.ToString());
            _uIDisplayData.ClearUI();
            _uIDisplayData.UpdateView();
        }
    }

    public void PressedTypeGameToggle(int gameType)
    {
        _activeHomeworkType = (GameType)gameType;

        // Maps homework types to the statistic types they are recorded under, so Ded becomes
        // PlusMinus; any other value is used unchanged. SetTypeToggleOn applies the reverse
        // mapping.
        switch (_activeHomeworkType)
        {
            case GameType.Ded:
                _activeType = GameType.PlusMinus;
                break;
            case GameType.Flash:
                _activeType = GameType.Plus;
                break;
            case GameType.FlashMinus:
                _activeType = GameType.Minus;
                break;
            case GameType.Mult:
                _activeType = GameType.Multiply;
                break;
            default:
                _activeType = (GameType)gameType;
                break;
        }

        if (Session.IsNewApi || mode == School.Mode.Homework)
        {
            UpdateView();
        }
        else
        {
            // The old path receives the mapped type, not the toggle's own value, as a number
            // string.
            _uIChooseButton.PressedTypeGameToggle(((int)_activeType).ToString());
            _uIDisplayData.ClearUI();
            _uIDisplayData.UpdateView();
        }
    }

    public void Close()
    {
        if (mode == School.Mode.Homework)
        {
            gameObject.SetActive(false);
            // In the new API the room controller is told to exit, but only when
            // CheckInstance(true) reports it.
            if (Session.IsNewApi && Singleton<School.NewRoomController>.CheckInstance(true))
                Singleton<School.NewRoomController>.I.OnExit(false);
        }
        else
        {
            gameObject.SetActive(false);
            // After hiding, the old path refreshes the header of the soroban stat panel.
            Singleton<UIPrimeController>.I.sorobanStatPanel.UpdateHeader();
        }
    }

    public void Init(School.Mode mode, List<StatItem> byDates)
    {
        this.mode = mode;
        _byDates = byDates;

        if (Session.IsNewApi || mode == School.Mode.Homework)
        {
            if (mode == School.Mode.Homework)
            {
                olympicsBtn.SetActive(false);
                arBtn.SetActive(false);
                _uIDisplayData.ClearUI();
                // Homework mode turns on the toggles matching the current homework's type and
                // width, then requests statistics; the view is drawn in GetStatCallback when they
                // arrive.
                SetTypeToggleOn(Api.HomeworkApi.currentHomework.HomeworkType);
                SetDigitsToggleOn(Api.HomeworkApi.currentHomework.width);
                Api.UserApi.GetStat(GetStatCallback);
            }
            else
            {
                olympicsBtn.SetActive(true);
                arBtn.SetActive(true);
                UpdateView();
            }
        }
        else
        {
            // Without the new API, the last saved homework, if any, sets the initial digit and
            // type filters.
            var lastHomework = Singleton<HomeworkController>.I.autoHomeworkPanel.GetSavedHomework();
            if (lastHomework != null)
            {
                SetDigitsToggleOn(lastHomework.digits);

                // Runs before SetTypeToggleOn because it fills _activeType from the saved
                // game_type, which SetTypeToggleOn then maps back to the toggle's type.
                PressedTypeGameToggle(lastHomework.game_type);
                SetTypeToggleOn(_activeType);
            }
            else
            {
                _uIDisplayData.ClearUI();
                // Invoking onValueChanged directly runs the handler even if the first toggle is
                // already on, since setting isOn to its current value raises no event.
                _uIChooseButton._togglesTypeGame[0].onValueChanged.Invoke(true);
                _uIChooseButton._togglesTypeGame[0].isOn = true;
            }
        }
    }

    internal void Init(School.Mode mode, DateTime day, List<Api.Types.Statistic> simulatorStat, List<Api.Types.Statistic> homeworkStat)
    {
        this.mode = mode;
        _selectedDateTime = day;
        // Simulator records come first, then homework records; the homework view later filters
        // both by the given day.
        _statistics = simulatorStat.Concat(homeworkStat).ToList();
        UpdateHomeworkView();
    }

    private void SetDigitsToggleOn(int width)
    {
        // Index i matches width i + 1, so width 3 turns on digitsToggles[2]; a width of 0 or above
        // the toggle count turns none on.
        for (var i = 0; i < digitsToggles.Length; i++)
        {
            if (i + 1 != width)
                continue;

            digitsToggles[i].isOn = true;
            return;
        }
    }

    private void SetTypeToggleOn(GameType type)
    {
        switch (type)
        {
            case GameType.PlusMinus:
                type = GameType.Ded;
                break;
            case GameType.Plus:
                type = GameType.Flash;
                break;
            case GameType.Minus:
                type = GameType.FlashMinus;
                break;
            case GameType.Multiply:
                type = GameType.Mult;
                break;
        }

        // Every toggle whose gameType matches is switched on; if none match, no toggle changes.
        foreach (var toggle in gameModeToggles)
        {
            if (toggle.gameType == type)
            {
                toggle.toggle.isOn = true;
            }
        }
    }

    private void UpdateView()
    {
        _uIDisplayData.ClearUI();
        if (mode == School.Mode.Homework || Session.IsNewApi)
        {
            // During an active lesson the day view is used even in the new API or homework mode.
            if (Session.IsLessonActive)
                UpdateDayView();
            else
                UpdateHomeworkView();
        }
        else
        {
            UpdateDayView();
        }
    }

    private void UpdateDayView()
    {
        // Keeps StatItems whose capacity equals the active digit count and whose gameType equals
        // the mapped _activeType, then adds one row per calculateId.
        var list = (from item in _byDates where (int)item.capacity == _activeDigits && item.gameType == _activeType select item).ToList();
        var groups = from item in list group item by item.calculateId into g select g;
        foreach (var g in groups.ToList())
        {
            var dayByMin = (from item in g select item).ToList();

            // Average speed of the group, rounded to one decimal, so speeds 2.0 and 3.0 give 2.5.
            // The first AddItem flag is true only for calculateId 0.
            var speed = (float)Math.Round(dayByMin.Sum(item => item.speed) / dayByMin.Count, 1);
            var rightCount = dayByMin.Sum(item => item.correctAnswers);
            var incorrectCount = dayByMin.Sum(item => item.incorrectAnswers);

            _uIDisplayData.AddItem(g.Key == 0, speed, rightCount, rightCount + incorrectCount, false);
        }
    }

    private void GetStatCallback(List<Api.Types.Statistic> statistics)
    {
        // Replaces any statistics given to Init and redraws.
        _statistics = statistics;
        UpdateHomeworkView();
    }

    private void UpdateHomeworkView()
    {
        _uIDisplayData.ClearUI();

        // Outside the new API nothing is drawn after clearing, whatever mode is set.
        if (!Session.IsNewApi || _statistics == null)
        {
            return;
        }

        foreach (var statistic in _statistics)
        {
            // A width of 0 is treated as one digit; the change is written into the shared
            // Statistic objects, so it persists for later redraws.
            if (statistic.width == 0)
                statistic.width = 1;
        }

        var list = (from statistic in _statistics where statistic.width == _activeDigits && statistic.HomeworkType == _activeHomeworkType select statistic).ToList();

        var eabacusGroups = from statistic in list group statistic by statistic.eabacus into g select g;

        // Homework mode always shows today; otherwise the day passed to Init is used.
        DateTime dayToCheck = mode == School.Mode.Homework ? DateTime.Today : _selectedDateTime;

        foreach (var eabacusGroup in eabacusGroups)
        {
            // DateTime.Parse reads each record's date string and throws if it cannot be parsed.
            // Only records from the checked day are grouped by isSimulator, giving at most two
            // rows per e-abacus group.
            var dayGroup = from statistic in eabacusGroup.Where(item => CompareDate(DateTime.Parse(item.date).Date, dayToCheck)) group statistic by statistic.isSimulator into g select g;

            foreach (var g in dayGroup)
            {
                var dayByMin = g.ToList();
                if (!dayByMin.Any())
                    continue;

                int rightCount;
                int count;
                float speed;

                if (_activeHomeworkType != GameType.GuessNumber)
                {
                    // Each Statistic counts as one task here, right when result is true. Speed is
                    // the summed GetAverageTime divided by 1000 and by the task count, rounded to
                    // one decimal, so values 3000 and 5000 over two records give 4.0.
                    rightCount = dayByMin.Count(statistic => statistic.result);
                    count = dayByMin.Count();

                    speed = (float)Math.Round(dayByMin.Sum(statistic => statistic.GetAverageTime()) / 1000 / count, 1);
                }
                else
                {
                    // For GuessNumber the totals come from the answer counters, and the summed
                    // average time is divided by the answer count without the 1000 factor: times 6
                    // and 4 with 4 right and 1 wrong answers give 2.0.
                    rightCount = dayByMin.Sum(statistic => statistic.correctAnswers);
                    var incorrectCount = dayByMin.Sum(statistic => statistic.incorrectAnswers);
                    count = rightCount + incorrectCount;
                    speed = (float)Math.Round(dayByMin.Sum(statistic => statistic.GetAverageTime()) / count, 1);
                }
                
                var isSimulator = g.Key;
                _uIDisplayData.AddItem(eabacusGroup.Key, speed, rightCount, count, isSimulator);
            }
        }
    }

    private bool CompareDate(DateTime date1, DateTime date2)
    {
        // Compares calendar dates only, so times of day and DateTime.Kind are ignored.
        return date1.Year == date2.Year && date1.Month == date2.Month && date1.Day == date2.Day;
    }
}
