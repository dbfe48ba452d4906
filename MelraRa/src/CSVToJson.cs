/*
 * Builds an indented JSON list of lesson themes from a semicolon-separated table, but only in
 * teacher mode. Start runs CreateJsonLessonData once. It reads every line of
 * Lessons/LessonsData.csv under the data path and groups the rows into ThemeItemJson objects, each
 * holding its lessons. Json.NET serializes them into Lessons/LessonsData_update.json, so the
 * source CSV is never overwritten.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using System.Linq;

public class CSVToJson : MonoBehaviour
{
    void Start()
    {
        CreateJsonLessonData();
    }

    private void CreateJsonLessonData()
    {
        // Outside teacher mode the component disables itself and writes nothing.
        if (!Singleton<LessonsController>.I.isTeacherMode)
        {
            enabled = false;
            return;
        }

        var themes = GetThemeItemsFromCSV();
        string json = JsonConvert.SerializeObject(themes, Formatting.Indented);

        File.WriteAllText(Application.dataPath + "/Lessons/LessonsData_update.json", json);
    }

    private List<ThemeItemJson> GetThemeItemsFromCSV()
    {
        var rows = new List<string>();
        var themes = new List<ThemeItemJson>();
        string[] splitters = { ";" };
        try
        {
            using (var reader = new StreamReader(Application.dataPath + "/Lessons/LessonsData.csv"))
            {
                while (!reader.EndOfStream)
                {
                    var line = reader.ReadLine();
                    rows.Add(line);
                }
            }
        }
        catch (Exception ex)
        {
            // The read error is logged and rethrown, so Start stops and no JSON is written.
            Utils.DebugEx.LogError(ex.Message);
            throw;
        }
        // Row 0 is skipped as a header. A row whose first field isn't "-" starts a theme and also
        // carries its first lesson, and the "-" rows after it add more lessons. For example,
        // "A;t1;p1;1.5;n1", "-;t2;p2;2;n2", "B;..." gives theme A with two lessons, then B.
        for (int x = 1; x < rows.Count; x++)
        {
            // Empty fields are dropped, so an empty cell shifts later columns left. Each non-blank
            // row needs five non-empty fields, because indices 1 to 4 are read.
            var items = rows[x].Split(splitters, StringSplitOptions.RemoveEmptyEntries);
            if (items.Length >= 1)
            {
                var lessons = new List<Lesson>();

                if (!(items[0] == "-"))
                {
                    var themeItem = new ThemeItemJson();
                    themeItem.SetName(items[0]);
                    themes.Add(themeItem);

                    for (int i = x; i < rows.Count; i++)
                    {
                        var itemsInRow = rows[i].Split(splitters, StringSplitOptions.RemoveEmptyEntries);
                        if (itemsInRow.Length >= 1)
                        {
                            if (i != x && itemsInRow[0] != "-")
                            {
                                themeItem.lessons = lessons;

                                // x is set one row before the next theme, so the outer loop's x++
                                // lands on it.
                                x = i - 1;
                                break;
                            }
                            else
                            {
                                var lesson = new Lesson();
                                lesson.lessonTheme = itemsInRow[1];
                                lesson.path = itemsInRow[2];

                                // A failed parse leaves version at 0.
                                float.TryParse(itemsInRow[3],
                                    System.Globalization.NumberStyles.Any,
                                    System.Globalization.CultureInfo.InvariantCulture,
                                    out lesson.version);

                                lesson.name = itemsInRow[4];

                                lessons.Add(lesson);

                                if (i + 1 >= rows.Count)
                                {
                                    themeItem.lessons = lessons;

                                    break;
                                }
                            }
                        }
                    }
                    themeItem.lessons = lessons;
                }
            }
        }
        return themes;
    }
}
