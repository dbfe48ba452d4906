/*
 * Keeps a local SQLite database of game scores in the app's persistent data folder. The Start
 * coroutine copies a bundled database from streaming assets when no local copy exists, downloading
 * it when the source path is a URL. It then creates the two tables if they are missing and deletes
 * old GuessNumber rows. Each query method opens its own connection from dbPath, so all of them
 * depend on Start having set that string first. Rows are tied to the session's user key, and
 * timestamps are milliseconds since the Unix epoch in UTC.
 */
using Mono.Data.Sqlite;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
public class DBManager : Singleton<DBManager>
{
    /// <summary>
    /// The bundled source and the local copy use this same file name.
    /// </summary>
    const string fileName = "QuavivexDB.db";
    /// <summary>
    /// ADO connection string of the form "URI=file:&lt;path&gt;". It is set at the beginning of
    /// Start and is null before then.
    /// </summary>
    string dbPath;

    void Awake()
    {
        // Keeps this object alive across scene loads, so the dbPath set in Start stays available.
        DontDestroyOnLoad(this);
    }
    /// <summary>
    /// Unity runs an IEnumerator Start as a coroutine, which lets the download below wait across
    /// frames. Because `new` hides the base Start, the base version has to be called explicitly.
    /// </summary>
    private new IEnumerator Start()
    {
        base.Start();

        // The copy lives under persistentDataPath because streaming assets are read-only at
        // runtime.
        string destination = Path.Combine(Application.persistentDataPath, fileName);
        dbPath = "URI=file:" + destination;
        // The bundled file is copied only on first run, so an existing local database keeps its
        // scores.
        if (!File.Exists(destination))
        {
           
            string source = Path.Combine(Application.streamingAssetsPath, fileName);
            byte[] dataBytes;

            
            // On some platforms, such as Android, streaming assets sit inside the package. There
            // the path is a URL that File cannot read, so it is fetched with UnityWebRequest.
            if (source.Contains("://") || source.Contains(":///"))
            {
                UnityWebRequest request = UnityWebRequest.Get(source);
                float startTime = Time.realtimeSinceStartup;
                yield return request.SendWebRequest();
                Utils.LogHelper.ProcessResponse(request, startTime, false);

                using (request)
                {
                    // Breaking out here skips the copy, CreateSchema and TruncateStatistics, even
                    // though dbPath has already been set.
                    if (request.isNetworkError || request.isHttpError || request.downloadHandler == null)
                    {
                        Utils.DebugEx.LogError("Failed to download db file: " + request.error);
                        yield break;
                    }
                    dataBytes = request.downloadHandler.data;
                }

                // An empty body also counts as a failure, so no zero-byte database file is
                // written.
                if (dataBytes == null || dataBytes.Length == 0)
                {
                    Utils.DebugEx.LogError("Downloaded db file is empty");
                    yield break;
                }
            }
            else
            {
                // Datei von lokalem Filesystem lesen
                dataBytes = File.ReadAllBytes(source);
            }
            Utils.DebugEx.Log("Loaded db file");

            // Verzeichnis anlegen, falls nicht vorhanden
            if (!Directory.Exists(Path.GetDirectoryName(destination)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(destination));
            }

            // Bytes go to a .tmp file first and are then moved into place. The destination
            // therefore appears only once the write has finished, and after an interrupted write
            // the next start repeats the copy because the destination is still absent.
            string tempDestination = destination + ".tmp";
            File.WriteAllBytes(tempDestination, dataBytes);

            // File.Move throws if the target already exists, so any file there is removed before
            // the move.
            if (File.Exists(destination))
            {
                File.Delete(destination);
            }

            File.Move(tempDestination, destination);

            Utils.DebugEx.Log("Copied db file");
        }
        Utils.DebugEx.Log(dbPath);

        // Runs on every start; IF NOT EXISTS leaves existing tables and their rows untouched.
        CreateSchema();
        // Every start prunes GuessNumber history to the last 14 days.
        TruncateStatistics();
    }

    /// <summary>
    /// Reuses one command object for both CREATE statements on a single connection.
    /// </summary>
    public void CreateSchema()
    {
        using (var conn = new SqliteConnection(dbPath))
        {
            conn.Open();
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                // PlayTimestamp holds epoch milliseconds, Digits is free text, and GameTime and
                // ShowTime are REAL seconds.
                cmd.CommandText = "CREATE TABLE IF NOT EXISTS 'GuessNumber' ('ID' INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE,'Token' TEXT NOT NULL,'PlayTimestamp' INTEGER NOT NULL,'Digits' TEXT NOT NULL,'Capacity' INTEGER NOT NULL,'CorrectAnswers' INTEGER NOT NULL,'IncorrectAnswers' INTEGER NOT NULL,'GameTime' REAL NOT NULL,'ShowTime' REAL NOT NULL)";
                int count = cmd.ExecuteNonQuery();
                Utils.DebugEx.Log("Create GuessNumber=" + count);

                cmd.CommandText = "CREATE TABLE IF NOT EXISTS 'OlympicLadder' ('ID' INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE,'LevelId' INTEGER NOT NULL,'Name' TEXT NOT NULL,'Token' TEXT NOT NULL,'CorrectAnswers' INTEGER NOT NULL,'PlayTime' REAL NOT NULL,'Timestamp' INTEGER NOT NULL)";
                count = cmd.ExecuteNonQuery();
                Utils.DebugEx.Log("Create OlympicLadder=" + count);
            }
        }
    }
    public void InserGameTypes(GameType gameType, StatisticsRequest statReq, Action<bool> callback)
    {
        long timestamp = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;

        using (var conn = new SqliteConnection(dbPath))
        {
            conn.Open();
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "INSERT INTO " + gameType + " (token, PlayTimestamp, theme, Capacity, CorrectAnswers, IncorrectAnswers, GameTime, ShowTime) VALUES (@token, @PlayTimestamp, @theme, @capacity, @correctAnswers, @incorrectAnswers, @GameTime, @ShowTime);";
                cmd.Parameters.Add(new SqliteParameter { ParameterName = "Token", Value = Session.I.UserKey });
                cmd.Parameters.Add(new SqliteParameter { ParameterName = "PlayTimestamp", Value = timestamp });
                cmd.Parameters.Add(new SqliteParameter { ParameterName = "theme", Value = JsonUtility.ToJson(statReq.theme) });
                cmd.Parameters.Add(new SqliteParameter { ParameterName = "theme", Value = JsonUtility.ToJson(statReq.theme) });
            }
        }
    }
    /// <summary>
    /// Adds one GuessNumber row for the current user, stamped with the current UTC time. Nothing is
    /// written when the session reports no settings available.
    /// </summary>
    public void InsertGuessNumberScore(string digitsStr, int capacity, int correctAnswers, int incorrectAnswers, float gameTime, float showTime)
    {
        if (!Session.I.SettingsAvailable)
        {
            return;
        }

        // Milliseconds since 1970-01-01 UTC. For example, 1.5 s after the epoch gives 1500.
        // GetGuessNumberScores and TruncateStatistics compare against the same unit.
        long timestamp = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;

        using (var conn = new SqliteConnection(dbPath))
        {
            conn.Open();
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "INSERT INTO GuessNumber (Token, PlayTimestamp, Digits, Capacity, CorrectAnswers, IncorrectAnswers, GameTime, ShowTime) VALUES (@Token, @PlayTimestamp, @Digits, @Capacity, @CorrectAnswers, @IncorrectAnswers, @GameTime, @ShowTime);";
                cmd.Parameters.Add(new SqliteParameter { ParameterName = "Token", Value = Session.I.UserKey });
                cmd.Parameters.Add(new SqliteParameter { ParameterName = "PlayTimestamp", Value = timestamp });
                cmd.Parameters.Add(new SqliteParameter { ParameterName = "Digits", Value = digitsStr });
                cmd.Parameters.Add(new SqliteParameter { ParameterName = "Capacity", Value = capacity });
                cmd.Parameters.Add(new SqliteParameter { ParameterName = "CorrectAnswers", Value = correctAnswers });
                cmd.Parameters.Add(new SqliteParameter { ParameterName = "IncorrectAnswers", Value = incorrectAnswers });
                cmd.Parameters.Add(new SqliteParameter { ParameterName = "GameTime", Value = gameTime });
                cmd.Parameters.Add(new SqliteParameter { ParameterName = "ShowTime", Value = showTime });
                int count = cmd.ExecuteNonQuery();
                Utils.DebugEx.Log("InsertScore=" + count);
                cmd.Dispose();
            }
        }
    }

    /// <summary>
    /// Returns the current user's GuessNumber rows from the last `days` days, newest first, with
    /// each value turned to text and with localized headers. The cutoff is now minus `days` in
    /// epoch ms, and rows at or after it are kept. For example, days = 7 returns the past week,
    /// while days = 0 puts the cutoff at the current instant and so returns almost nothing.
    /// </summary>
    public StatResponse GetGuessNumberScores(int days)
    {
        long timestamp;
        {
            DateTime nowMinusPeriod = DateTime.UtcNow;
            nowMinusPeriod = nowMinusPeriod.AddDays(-days);
            TimeSpan t = nowMinusPeriod - new DateTime(1970, 1, 1);
            timestamp = (long)t.TotalMilliseconds;
        }

        List<StatData> scores = new List<StatData>();

        using (var conn = new SqliteConnection(dbPath))
        {
            conn.Open();
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "SELECT PlayTimestamp, Digits, Capacity, CorrectAnswers, IncorrectAnswers, GameTime, ShowTime FROM GuessNumber WHERE Token=@TokenParam AND PlayTimestamp >= @Timestamp ORDER BY PlayTimestamp DESC;";
                cmd.Parameters.Add(new SqliteParameter { ParameterName = "TokenParam", Value = Session.I.UserKey });
                cmd.Parameters.Add(new SqliteParameter { ParameterName = "Timestamp", Value = timestamp });

                SqliteDataReader reader = cmd.ExecuteReader();
                int i = 1;
                while (reader.Read())
                {
                    // The seven slots match the seven selected columns, in SELECT order.
                    object[] values = new object[7];
                    reader.GetValues(values);

                    StatData r = new StatData
                    {
                        fields = new string[values.Length]
                    };
                    for (int j = 0; j < values.Length; j++)
                    {
                        // Values are converted with ToString, so the timestamp is handed on as raw
                        // epoch-millisecond text.
                        r.fields[j] = values[j].ToString();
                    }

                    scores.Add(r);
                    i++;
                }
                reader.Close();
                reader = null;

                cmd.Dispose();
            }
            conn.Close();
        }
        {
            StatResponse stats = new StatResponse();
            // Each header labels the field at the same index in StatData.fields, so this order
            // must match the SELECT column order.
            stats.headers = new string[] { Session.GetLanguageString("StatHeaderTimeText"), Session.GetLanguageString("topicGuessNumber"), Session.GetLanguageString("StatHeaderCapacityText"), Session.GetLanguageString("correct_message"), Session.GetLanguageString("incorrect_message"), Session.GetLanguageString("game_time_text"), Session.GetLanguageString("show_time_text") };
            // When there are no rows, data is null rather than an empty array, so callers must
            // check for null.
            stats.data = scores.Count > 0 ? scores.ToArray() : null;
            return stats;
        }
    }
    /// <summary>
    /// Deletes GuessNumber rows that are 14 days old or older, for every token and not just the
    /// current user. For example, a run on day 20 removes rows stamped at day 6 or earlier.
    /// OlympicLadder is not pruned.
    /// </summary>
    public void TruncateStatistics()
    {
        long timestamp;
        {
            DateTime nowMinusPeriod = DateTime.UtcNow;
            nowMinusPeriod = nowMinusPeriod.AddDays(-14);
            TimeSpan t = nowMinusPeriod - new DateTime(1970, 1, 1);
            timestamp = (long)t.TotalMilliseconds;
        }

        using (var conn = new SqliteConnection(dbPath))
        {
            conn.Open();
            using (var cmd = conn.CreateCommand())
            {
                // Uses <= so a row exactly at the cutoff is removed. GetGuessNumberScores uses >=,
                // which keeps such a row.
                cmd.CommandText = "DELETE FROM GuessNumber WHERE PlayTimestamp <= @Timestamp";
                cmd.Parameters.Add(new SqliteParameter { ParameterName = "Timestamp", Value = timestamp });
                int count = cmd.ExecuteNonQuery();
                Utils.DebugEx.Log("TruncateStatistics=" + count);
                cmd.Dispose();
            }
            conn.Close();
        }
    }



    /// <summary>
    /// Keeps at most one OlympicLadder row per user and level, holding the best result: more
    /// correct answers wins, and on a tie the shorter time wins. Example with a stored 8 correct in
    /// 30.0 s: a new 8 in 28.5 s replaces it, 8 in 30.0 s changes nothing, and 9 in 40 s replaces
    /// it. A worse or equal result leaves the table unchanged.
    /// </summary>
    public void InsertOlympicScore(int levelId, int correctAnswers, float time)
    {
        long timestamp = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;

        using (var conn = new SqliteConnection(dbPath))
        {
            conn.Open();

            // Im aktuellen Level existiert ein Eintrag mit Key ID?
            int ID = -1;
            // Stays true until a stored row at least as good as the new result is found.
            bool isBetterResult = true;
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "SELECT ID, CorrectAnswers, PlayTime FROM OlympicLadder WHERE Token=@Token AND LevelId=@LevelId;";
                cmd.Parameters.Add(new SqliteParameter { ParameterName = "Token", Value = Session.I.UserKey });
                cmd.Parameters.Add(new SqliteParameter { ParameterName = "LevelId", Value = levelId });

                SqliteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    object[] values = new object[3];
                    reader.GetValues(values);

                    ID = int.Parse(values[0].ToString());
                    var corAnswers = int.Parse(values[1].ToString());
                    var pTime = float.Parse(values[2].ToString());

                    // Stops at the first stored row that is as good or better. The method then
                    // returns without writing.
                    if (correctAnswers < corAnswers ||
                        correctAnswers == corAnswers && time >= pTime)
                    {
                        isBetterResult = false;
                        break;
                    }
                }

                cmd.Dispose();
            }

            if (!isBetterResult)
            {
                // Returning here still closes the connection through the using block.
                return;
            }

            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                // An ID of 0 or more means a row was found and is updated in place, keeping that
                // ID. Otherwise a new row is inserted and AUTOINCREMENT assigns its ID.
                if (ID >= 0)
                {

                    cmd.CommandText = "UPDATE OlympicLadder SET LevelId=@LevelId, Name=@Name, Token=@Token, CorrectAnswers=@CorrectAnswers, PlayTime=@PlayTime, TimeStamp=@TimeStamp WHERE ID=@ID";
                    cmd.Parameters.Add(new SqliteParameter { ParameterName = "ID", Value = ID });
                }
                else
                {
                    cmd.CommandText = "INSERT INTO OlympicLadder (LevelId, Name, Token, CorrectAnswers, PlayTime, TimeStamp) VALUES (@LevelId, @Name, @Token, @CorrectAnswers, @PlayTime, @TimeStamp);";
                }
                cmd.Parameters.Add(new SqliteParameter { ParameterName = "LevelId", Value = levelId });
                // The name is read from the session on every write, so an update also refreshes
                // the displayed name.
                cmd.Parameters.Add(new SqliteParameter { ParameterName = "Name", Value = Session.I.UserName });
                cmd.Parameters.Add(new SqliteParameter { ParameterName = "Token", Value = Session.I.UserKey });
                cmd.Parameters.Add(new SqliteParameter { ParameterName = "CorrectAnswers", Value = correctAnswers });
                cmd.Parameters.Add(new SqliteParameter { ParameterName = "PlayTime", Value = time });
                cmd.Parameters.Add(new SqliteParameter { ParameterName = "TimeStamp", Value = timestamp });
                int count = cmd.ExecuteNonQuery();
                Utils.DebugEx.Log("Insert Olympic record=" + count);
                cmd.Dispose();
            }
        }
    }
    /// <summary>
    /// Returns every user's row for one level as raw value arrays of Name, CorrectAnswers, PlayTime
    /// and TimeStamp, best first: more correct answers, then shorter time. When nothing matches,
    /// the result is an empty list, not null.
    /// </summary>
    public List<object[]> GetOlympicLadder(int levelId)
    {
        List<object[]> scores = new List<object[]>();

        using (var conn = new SqliteConnection(dbPath))
        {
            conn.Open();
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "SELECT Name, CorrectAnswers, PlayTime, TimeStamp FROM OlympicLadder WHERE LevelId=@LevelId ORDER BY CorrectAnswers DESC, PlayTime ASC;";
                cmd.Parameters.Add(new SqliteParameter { ParameterName = "LevelId", Value = levelId });

                SqliteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    object[] values = new object[4];
                    reader.GetValues(values);

                    scores.Add(values);
                }

                cmd.Dispose();
            }
        }
        return scores;
    }

}
