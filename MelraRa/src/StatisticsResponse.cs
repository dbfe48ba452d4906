/*
 * Data types for an olympiad leaderboard: a list of student rows plus the leader of the last day.
 */
using System;
using UnityEngine;

[Serializable]
public class OlympicStatisticsRequest
{
    public OlympicRowData[] students;
    
    public OlympicRowData leader_last_day;
}

[Serializable]
public class OlympicRowData
{
    public int position;

    public OlympicUser user;

    /// <summary>
    /// These values stay strings, so callers must parse them if they need numbers.
    /// </summary>
    public string level_id = string.Empty;
    
    public string answer_correct = string.Empty;
    
    public string answer_avg_time = string.Empty;
}

[Serializable]
public class OlympicUser
{
    /// <summary>
    /// Marks the row that belongs to the viewing user.
    /// </summary>
    public bool current_user;

    public string name = string.Empty;
}
