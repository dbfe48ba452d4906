/*
 * Data types for sending game results. StatisticsRequest covers counting games, with the theme as
 * a Topic and as a string. MultStatisticsRequest covers multiplication games.
 */
using System;
using UnityEngine;

[Serializable]
public class StatisticsRequest
{
	public string token = string.Empty;

    public string task_id = string.Empty;

    public Topic theme;
    
    public string themeStr;

    public GameType gameType;

    public float speed;

    public int calculate;

    public int digits;

    public int result;
    
    public int correctAnswer;
    
    public int inputAnswer;
		
	public string optype = string.Empty;

    public string opnum = string.Empty;

    public bool oneString;
    
    public int actions;

    /// <summary>
    /// The sequence is kept as integers, next to the correct and the entered answers.
    /// </summary>
    public int[] seq;
}
[Serializable]
public class MultStatisticsRequest
{
    public string token = string.Empty;

    public string task_id = string.Empty;

    public float time;

    public float show_time;

    public int factor;

    public int digits;

    public int abacus;
}
