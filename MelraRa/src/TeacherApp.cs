/*
 * In teacher mode only, loads lessons from local folders under Application.dataPath/Lessons. Each
 * lesson folder holds a CSV named after the folder and an audio subfolder. PickLessonAsync loads
 * both and passes them to LessonsController.PickTeacherLesson.
 */
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class TeacherApp : Singleton<TeacherApp>
{
    string path;

    public override void Start()
    {
        // Outside teacher mode the object disables itself, so path is never set.
        if (!LessonsController.I.isTeacherMode)
        {
            gameObject.SetActive(false);
            return;
        }
        path = Application.dataPath + "/Lessons";
        DirectoryInfo directory = new DirectoryInfo(path);

        if (!directory.Exists)
        {
            directory.Create();
        }
    }

    public List<string> LoadLessonsFolder()
    {
        DirectoryInfo dirInfo = new DirectoryInfo(Application.dataPath + "/Lessons");
        DirectoryInfo[] dirs = dirInfo.GetDirectories();
        List<string> lessons = new List<string>();
        foreach (var item in dirs)
        {
            lessons.Add(item.Name);
        }
        return lessons;
    }
    public async Task PickLessonAsync(string name)
    {
        // For the name "L1", this reads Lessons/L1/L1.csv and loads clips from Lessons/L1/audio.
        string dirPath = path + "/" + name + "/" + name + ".csv";
        string audioDirPath = path + "/" + name + "/" + "audio";

        string loadedText =  Singleton<LessonCache>.I.LoadCSVFile(null, dirPath);
        List<AudioClip> audioClips = await Singleton<LessonCache>.I.Test(audioDirPath);   
        LessonsController.I.PickTeacherLesson(loadedText, audioClips);
    }

}
