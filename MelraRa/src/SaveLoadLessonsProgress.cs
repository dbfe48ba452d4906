/*
 * Keeps per-user lesson progress in a JSON file under the persistent data folder. SaveLesson
 * reloads the file, merges the given lesson into the list and writes the whole list back, so the
 * file holds the real state and the lessons field is a working copy.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class SaveLoadLessonsProgress : Singleton<SaveLoadLessonsProgress>
{
    #region Public Fields and Properties
    public List<Lesson> lessons;
    public static Action afterSave;
    #endregion
    #region Private Fields and Properties
    string savePath;
    bool loadFailed;
    #endregion

    #region Unity Methods
    private void Awake()
    {
        if(Singleton<Session>.CheckInstance())
        {
            // With a session, the file sits in a per-user folder; Start creates that folder, since
            // File.WriteAllText does not create directories.
            savePath = Application.persistentDataPath + "/Saves/" + Session.I?.UserName + "/AllowedLessons.json";
        }
        else
        {
            savePath = Application.persistentDataPath + "/Saves/AllowedLessons.json";
        }
    }

    public override void Start()
    {
        DirectoryInfo directory = new DirectoryInfo(Application.persistentDataPath + "/Saves/" + Session.I?.UserName);
        if (!directory.Exists)
        {
            directory.Create();
        }
    }
    #endregion
    #region Public Methods
    public void LoadAllowLessons()
    {
        try
        {
            loadFailed = false;
            //читаем файл
            byte[] bytes = File.ReadAllBytes(savePath);
            //расшифровываем файл
            string jsonString = System.Text.Encoding.UTF8.GetString(bytes);
            //инциализируем класс и перемещаем расшифрованные данные в объект класса
            lessons = new List<Lesson>();
            lessons = JsonConvert.DeserializeObject<List<Lesson>>(jsonString);
        }
        catch(Exception e)
        {
            // Only a real read error blocks saving, while a missing file or folder counts as no
            // saved progress. Any other exception, such as bad JSON, also leaves lessons null with
            // loadFailed false.
            loadFailed = e is IOException && !(e is FileNotFoundException || e is DirectoryNotFoundException);
            print("файла AllowedLessons в папке " + savePath+ " нет");
            lessons = null;
        }
    }

    public void SaveLesson(Lesson lesson)
    {
        LoadAllowLessons();
        if (loadFailed)
        {
            Debug.LogError("AllowedLessons file at " + savePath + " could not be read; progress not saved");
            return;
        }
        if(lessons != null)
        {

            // Matching uses Lesson's equality, and afterSave fires only when a lesson is newly
            // added.
            if (!lessons.Contains(lesson))
            {
                lessons.Add(lesson);
                afterSave?.Invoke();
            }
            else
            {
                int ind = lessons.IndexOf(lesson);
                lessons[ind].currState = lesson.currState;
                // isOver never goes back to false: once a lesson is completed it stays completed,
                // while currState is always overwritten.
                lessons[ind].isOver = lessons[ind].isOver ? lessons[ind].isOver : lesson.isOver;
            }
        }
        else
        {
            // No file yet, or a file holding JSON null, starts a fresh list.
            lessons = new List<Lesson>();
            lessons.Add(lesson);
            afterSave?.Invoke();
        }

        string jsonString = JsonConvert.SerializeObject(lessons, Formatting.Indented);
        File.WriteAllText(savePath, jsonString);
    }

    public void TestSave()
    {
        Lesson lesson = new Lesson("1", "lesson1");
        SaveLesson(lesson);
    }
    #endregion
}
