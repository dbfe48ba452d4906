/*
 * Data types for tabular statistics and per-lesson abacus results.
 */
using System;
using System.Collections.Generic;
using TeacherPro;
using UnityEngine;

[Serializable]
public class StatResponse
{
    public string[] headers;

    public StatData[] data;

    /// <summary>
    /// Starts with eight empty header slots, which a deserialized array replaces.
    /// </summary>
    public StatResponse()
    {
        headers = new string[8];
    }
}

[Serializable]
public class StatData
{
    public string[] fields;

    public StatData()
    {
        // Eight slots, the same count as the headers in StatResponse.
        fields = new string[8];
    }
}

[Serializable]
public class StatTPRO
{
    public int id;
    public string eabacusMAC;
    public int lessonId;
    public int pupilId;
    public int okNum;
    public int okAverageMs;
    public long testHash;
    /// <summary>
    /// Holds the raw mistakes. mistakesNum and mistakesDecoded sit beside it as separate fields
    /// that must be filled on their own.
    /// </summary>
    public List<int> mistakes;
    public int mistakesNum;
    public List<string> mistakesDecoded;
    public DateTime updatedAt;
    public DateTime createdAt;
    /// <summary>
    /// Unity's Header attribute only adds a label above this field in the inspector.
    /// </summary>
    [Header("Для счёт")]
    public string eabacusId;
    public int status;
    public List<int> statisticsData;
}
