/*
 * Shows the signed-in user's award counts and quest total. Show activates the panel and starts two
 * separate requests, and their callbacks fill the labels in whatever order the responses arrive.
 * _lastUserId records whose awards were last shown, so OnEnable resets every label to zero when a
 * different user opens the panel and the previous user's counts are not shown.
 */
using Api;
using Api.Types;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIAchievementsPanel : MonoBehaviour
{
    public TextMeshProUGUI olympicCountText;
    public Image[] bracelets;
    public TextMeshProUGUI homeworkDoneText;
    public TextMeshProUGUI actionsText;
    public TextMeshProUGUI questsCountText;
    /// <summary>
    /// Set only after a successful awards load and starts at zero, so any signed-in id other than
    /// zero clears the panel on its first enable.
    /// </summary>
    private int _lastUserId;

    private void OnEnable()
    {
        if (Singleton<Session>.I.UserId != _lastUserId)
        {
            Clear();
        }
    }

    private void Clear()
    {
        olympicCountText.text = "0";
        homeworkDoneText.text = "0";
        actionsText.text = "0";
        questsCountText.text = "0";
        SetBraceletsCount(0);
    }

    /// <summary>
    /// The first count images get full opacity and the rest are half transparent. For example,
    /// count 2 with five images gives alpha 1, 1, 0.5, 0.5, 0.5, and a count above the array length
    /// lights every image.
    /// </summary>
    private void SetBraceletsCount(int count)
    {
        for (var i = 0; i < bracelets.Length; i++)
            bracelets[i].color = new Color(1, 1, 1, i < count ? 1 : 0.5f);
    }
    public void Show()
    {
        gameObject.SetActive(true);
        UserApi.GetAwards(OnAwardsLoaded);
        VillageApi.GetQuestsStats(OnQuestStatisticsLoaded);
    }

    private void OnAwardsLoaded(Awards awards)
    {
        // A null awards response runs Clear, which also zeroes the quest label even if the quest
        // stats arrived first.
        if (awards != null)
        {
            _lastUserId = Singleton<Session>.I.UserId;
            olympicCountText.text = awards.olympic_wins.ToString();
            SetBraceletsCount(awards.bracelet_count);
            homeworkDoneText.text = awards.cycles_over_50.ToString();
            actionsText.text = awards.correct_actions.ToString();
        }
        else
            Clear();
    }

    private void OnQuestStatisticsLoaded(QuestStatistics stat)
    {
        // A null statistics response leaves the quest label unchanged.
        if (stat != null)
            questsCountText.text = stat.total.ToString();
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}
