/*
 * Shows the current homework: a date line, an optional days-done line, and the game settings in
 * UINextSetPanel. Each update stores its arguments, and a language change replays the last update,
 * with isNew choosing which of the two update methods ran last. Cancelling logs the user out for
 * mandatory manual homework and otherwise quits homework through HomeworkController.
 */
using System;
using System.Collections.Generic;
using Api.Types;
using TMPro;
using UnityEngine;

public class UIHomework : MonoBehaviour
{
    #region Inspector Variables

    [SerializeField] private TextMeshProUGUI dateText = null;
    [SerializeField] private TextMeshProUGUI daysText = null;
    [SerializeField] private UINextSetPanel gamePanel = null;

    #endregion Inspector Variables

    #region UnityEvents

    void Start()
    {
        // Both labels' parent rows start hidden; the update methods turn them on once data
        // arrives.
        dateText.transform.parent.gameObject.SetActive(false);
        daysText.transform.parent.gameObject.SetActive(false);
    }

    private bool langChangeSubscribed;
    void OnEnable()
    {
        // The flag keeps repeated enables from adding UpdateLanguage more than once, and lets
        // OnDisable remove it only if it was added.
        if (!langChangeSubscribed)
        {
            Session.OnLanguageChange += UpdateLanguage;
            langChangeSubscribed = true;
        }
    }
    void OnDisable()
    {
        if (langChangeSubscribed)
        {
            Session.OnLanguageChange -= UpdateLanguage;
            langChangeSubscribed = false;
        }
    }
    #endregion UnityEvents

    public void Init()
    {
        gamePanel.SetEmpty();
    }

    private KeyValuePair<bool, ManualHomeworkResponse> savedHomework;
    public void UpdateHomework(bool noHomework, ManualHomeworkResponse homework = null)
    {
        savedHomework = new KeyValuePair<bool, ManualHomeworkResponse>(noHomework, homework);
        isNew = false;


        dateText.transform.parent.gameObject.SetActive(true);
        // Either the flag or a null homework gives the empty state, and the days row is left as it
        // was.
        if (noHomework || homework == null)
        {
            gamePanel.SetEmpty();
            dateText.text = Session.GetLanguageString("no_homework");
            return;
        }
        daysText.transform.parent.gameObject.SetActive(true);
        dateText.text = Session.GetLanguageString("homework_for") + " " + FormatHWDate(homework.date);
        string topic = SorobanUtility.GetTopicShortName(homework.gameType, homework.topic);
        // The key is built from the game type's numeric value; for example, a value of 3 gives
        // "MiniGameName3".
        string gameName = Session.GetLanguageString($"MiniGameName{(int)homework.gameType}");

        gamePanel.SetNextHomework(gameName, homework.digits, homework.speed, homework.show_time, homework.game_time, homework.actions, homework.game_count, homework.optype,
                                  homework.opnum, 0, Singleton<HomeworkController>.I.CalculateTypesSprites[homework.calculate],
                                  topic);
    }

    private Homework savedNewHomework;
    private bool isNew;
    public void OnCancel()
    {
        // All three conditions must hold for a logout; otherwise the homework is simply quit.
        if (Session.I.IsHomeworkSet && Session.I.HomeworkType == HomeworkType.Manual && Singleton<HomeworkController>.I.IsCurrentHomeworkMandatory)
        {
            Session.I.LogOut(null, true);
        }
        else
        {
            Singleton<HomeworkController>.I.QuitHomework();
        }
    }
    [Obsolete]
    internal void UpdateNewHomework(bool noHomework, Homework homework = null)
    {
        isNew = true;
        dateText.transform.parent.gameObject.SetActive(true);
        daysText.transform.parent.gameObject.SetActive(true);
        // Cleared before the empty check, so a language change after an empty update passes
        // noHomework true and a null homework back in.
        savedNewHomework = null;
        if (noHomework || homework == null)
        {
            gamePanel.SetEmpty();
            dateText.text = Session.GetLanguageString("no_homework");
            return;
        }

        Api.CycleInfo cicles = Singleton<HomeworkController>.I.GetCurrentCycles();
        string daysStr = "";
        if (cicles != null)
        {
            // For example, 3 of 10 days done gives " (3/10)".
            daysStr = $" ({cicles.days_done}/{cicles.days_all})";
        }

        dateText.text = Session.GetLanguageString("homework_for") + " " + homework.GetDateString();
        daysText.text = daysStr;

        savedNewHomework = homework;
        gamePanel.SetNextHomework(homework);
    }

    private void UpdateLanguage()
    {
        if (isNew)
        {
            UpdateNewHomework(savedNewHomework == null, savedNewHomework);
        }
        else
        {
            UpdateHomework(savedHomework.Key, savedHomework.Value);
        }
    }

    static string FormatHWDate(string date)
    {
        return GameHelper.FormatDate(date);
    }
}
