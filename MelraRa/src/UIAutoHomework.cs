/*
 * Drives the automatic-homework panel: the cycles-done line, the description of the next set, the
 * finished message and the cancel button. Init and ContinueHomework clear the set panel and hide
 * the finished message. AutoHomeworkMapLoaded records and shows the cycle count, and
 * AutoHomeworkLoaded stores the next homework and fills the set panel. FinishHomework redraws the
 * stored map result with the cycle count advanced by SorobanUtility.GetNextCyclesDone. A
 * language-change subscription is held while the panel is enabled.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIAutoHomework : MonoBehaviour
{
    [SerializeField] public TextMeshProUGUI cyclesTxt;
    [SerializeField] public TextMeshProUGUI finishedMessage;
    [SerializeField] UINextSetPanel setPanel;
    [SerializeField] Button cancelButton;

    /// <summary>
    /// Tracks the subscription so enable and disable never add or remove the handler twice.
    /// </summary>
    bool langChangeSubscribed;
    /// <summary>
    /// Key tells whether homework exists and Value holds the cycles-done text. It is kept so
    /// FinishHomework can redraw the line without a new request.
    /// </summary>
    KeyValuePair<bool, string> savedCycles;
    AutoHomeworkResponse savedHomework;

    public AutoHomeworkResponse GetSavedHomework() => savedHomework;
    /// <summary>
    /// The cycles row stays hidden until Init or AutoHomeworkMapLoaded shows it.
    /// </summary>
    void Start() => cyclesTxt.transform.parent.gameObject.SetActive(false);

    private void OnEnable()
    {
        if (!langChangeSubscribed)
        {
            Session.OnLanguageChange += UpdateLanguage;
            langChangeSubscribed = true;
        }
    }

    private void OnDisable()
    {
        if (langChangeSubscribed)
        {
            Session.OnLanguageChange -= UpdateLanguage;
            langChangeSubscribed = false;
        }
    }

    public void Init(bool isAutoHomeworkMap)
    {
        Singleton<UIPrimeController>.I.GoTimerPanel(false);

        setPanel.SetEmpty();
        // On the auto-homework map the row stays hidden until AutoHomeworkMapLoaded runs;
        // elsewhere it is shown empty.
        cyclesTxt.transform.parent.gameObject.SetActive(!isAutoHomeworkMap);
        if (!isAutoHomeworkMap)
            cyclesTxt.text = string.Empty;
        finishedMessage.gameObject.SetActive(false);
        cancelButton.gameObject.SetActive(false);
    }

    public void ContinueHomework()
    {
        Singleton<UIPrimeController>.I.GoTimerPanel(false);
        setPanel.SetEmpty();
        finishedMessage.gameObject.SetActive(false);
    }

    public void FinishHomework()
    {
        ContinueHomework();
        finishedMessage.gameObject.SetActive(true);
        Utils.DebugEx.Log($"FinishHomework: \n{Environment.StackTrace}");
        // Reuses the stored flag with an advanced cycle string. If AutoHomeworkMapLoaded never
        // ran, savedCycles is still its default of false and null.
        AutoHomeworkMapLoaded(savedCycles.Key, SorobanUtility.GetNextCyclesDone(savedCycles.Value));
    }

    public void OnCyecleCompleteSubmit()
    {
        Singleton<HomeworkController>.I.AnotherHWStatus = YesNoChoice.Yes;
        cyclesTxt.transform.parent.gameObject.SetActive(true);
        finishedMessage.gameObject.SetActive(false);
    }

    public void OnCancel()
    {
        Singleton<HomeworkController>.I.QuitHomework();
        // The finished message is checked before it is hidden below, so the stats panel opens only
        // when homework had finished and the old API is in use.
        if (finishedMessage.gameObject.activeSelf && Session.IsOldApi)
            Singleton<UIPrimeController>.I.GoSorobanNewStatPanel(true, School.Mode.Homework, null);
        finishedMessage.gameObject.SetActive(false);
    }

    public void AutoHomeworkMapLoaded(bool isHomework, string cyclesDone, Api.AutoHWMapAltResponse altResponse = null)
    {
        savedCycles = new KeyValuePair<bool, string>(isHomework, cyclesDone);
        cyclesTxt.transform.parent.gameObject.SetActive(true);
        // For example, isHomework true with cyclesDone "3" gives the localized "cycles_done" text
        // followed by ": 3".
        cyclesTxt.text = isHomework ? (Session.GetLanguageString("cycles_done")+": "+cyclesDone) : Session.GetLanguageString("no_homework");
        finishedMessage.text = Session.GetLanguageString("auto_homework_done");
        // The daily-limit response overrides both texts and shows the finished message, using the
        // server's cycle count instead of cyclesDone.
        if(altResponse!=null && altResponse.response == "cycles_done_this_day")
        {
            finishedMessage.gameObject.SetActive(true);
            finishedMessage.text = Session.GetLanguageString("cycles_done_this_day");
            cyclesTxt.text = Session.GetLanguageString("cycles_done")+": "+altResponse.cycles_done;
        }
    }

    public void AutoHomeworkLoaded(AutoHomeworkResponse homework)
    {
        // A null response keeps the previous savedHomework and leaves the set panel unchanged.
        if (homework == null)
            return;
        savedHomework = homework;
        string topicShortName = SorobanUtility.GetTopicShortName((GameType)homework.game_type, homework.topic);
        // game_type also forms the language key, so game type 2 reads "MiniGameName2". calculate
        // indexes the controller's sprite list.
        setPanel.SetNextHomework(Session.GetLanguageString("MiniGameName" + homework.game_type), homework.digits, homework.speed, homework.show_time, homework.game_time, homework.actions, 0, homework.optype, homework.opnum, homework.game_level,
            Singleton<HomeworkController>.I.CalculateTypesSprites[homework.calculate],
            topicShortName);
        cancelButton.gameObject.SetActive(true);
    }

    void UpdateLanguage()
    {

    }
}
