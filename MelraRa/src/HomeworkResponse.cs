/*
 * Data types for homework and settings payloads. Manual and auto homework share the abstract
 * HomeworkResponse fields. AutoHomeworkMap describes a cycle map and parses its total cycle count
 * from a "done/total" string. SchoolSettingsResponse keeps topic and digits as strings.
 */
using System;
using UnityEngine;

[Serializable]
public abstract class HomeworkResponse
{
    public int[] topic;
    
    public int calculate;

    public int digits;

    public float speed;

    public int actions;

    public float game_time;

    public string optype = string.Empty;

    public string opnum = string.Empty;

    public float show_time;

    public int blocked;
}
[Serializable]
public class ManualHomeworkResponse : HomeworkResponse
{
    public int repeat;

    public string date = string.Empty;

    public string id = string.Empty;

    public int game_count;

    public int am;

    public GameType gameType;
    
    public bool oneString;
}

[Serializable]
public class AutoHomeworkMap
{
    /// <summary>
    /// Returns the part after the first '/', for example "3/10" gives 10. It returns 0 when
    /// cycles_done is null, has no '/', or the second part is not an integer.
    /// </summary>
    public int AllCyclesCount
    {
        get
        {
            if (cycles_done == null)
            {
                return 0;
            }

            var split = cycles_done.Split('/');
            if (split.Length > 1 && int.TryParse(split[1], out var allCount))
            {
                return allCount;
            }

            return 0;
        }
    }

    public AutoHomeworkMapItem[] map;
    public int time_remainder;
    public int game_duration;
    public string cycles_done;
    public int blocked;
}

[Serializable]
public class AutoHomeworkMapItem
{
    public string set_id;
    public int brief_index;
    public int min;
    public int max;
}
/// <summary>
/// Marked Obsolete, so any use raises a compiler warning. It adds a game type, a level and a card
/// to the shared homework fields.
/// </summary>
[Serializable, Obsolete]
public class AutoHomeworkResponse : HomeworkResponse
{
    public int game_type;
    
    public int game_level;

    public CardResponse card;
}
[Serializable]
public class SchoolSettingsResponse
{
    public string topic;

    public string digits;
}
