/*
 * Holds the statistics list types. UIStatDateItem shows one date row with counters for each game
 * type and reports clicks to the stat panel. StatItem is one result record whose ordering puts
 * newer dates first.
 */
using System;
using Api;
using Api.Types;
using AR.Utils;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[Serializable]
public class StatDateItem
{
    public GameType key;
    [SerializeField]
    public TextMeshProUGUI[] numbers;
}
public class UIStatDateItem : MonoBehaviour
{
    public TextMeshProUGUI date;
    [SerializeField]
    public StatDateItem[] byType;
    private DateTime dateTime;

    public UIStatDateItem Init(DateTime dateTime)
    {
        this.dateTime = dateTime;
        // Shows the date as year-month-day, e.g. 2020-03-07.
        date.text = dateTime.ToString("yyyy-MM-dd");
        for (int i = 0; i < byType.Length; i++)
        {
            for (int j = 0; j < byType[i].numbers.Length; j++)
            {
                // Every counter starts at zero until UpdateByType fills it.
                byType[i].numbers[j].text = "0";
            }
        }
        return this;
    }
    public void UpdateByType(GameType type, params int[] values)
    {
        for (int i = 0; i < byType.Length; i++)
        {
            // Only the first entry with a matching key is updated; values fill its numbers in
            // order, and more values than numbers makes the index throw.
            if (type == byType[i].key)
            {
                for (int j = 0; j < values.Length; j++)
                {
                    byType[i].numbers[j].text = values[j].ToString();
                }
                break;
            } 
        }
    }
    public void OnClick()
    {
        Singleton<UIPrimeController>.I.sorobanStatPanel.OnDateClick(dateTime);
    }
}

public struct StatItem : IComparable<StatItem>
{
    /// <summary>
    /// Newtonsoft skips this field, so it is not part of the JSON form.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public DateTime dateTime;
    public GameType gameType;
    public string theme;
    public Capacity capacity;
    public float speed;
    public int correctAnswers;
    public int incorrectAnswers;
    public int calculateId;
    public bool isCorrect;
    public int CompareTo(StatItem other)
    {
        if (this.dateTime < other.dateTime)
            return 1;
        else if (this.dateTime > other.dateTime)

            return -1;
        else
        return 0;
    }
}
