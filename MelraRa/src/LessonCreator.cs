/*
 * Turns a lesson's semicolon-separated CSV script into LessonState steps and attaches audio clips
 * to them by name. Online, CreateLessonOnline has LessonDownloader fetch the script.
 * GetClipsAndText then parses it into LessonsController's states and requests the referenced
 * audio. LessonDownloader hands the clips and states back to AddAudioInStates, which links them
 * and fires the static callback. CreateComplexLesson does the parsing and linking in one call when
 * the text and clips are already at hand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utils;

public class LessonCreator : MonoBehaviour
{
    public List<AudioClip> audioClips;
    public List<LessonState> stateTest;
    /// <summary>
    /// Fired at the end of AddAudioInStates, in addition to the per-call callback of
    /// CreateComplexLesson.
    /// </summary>
    public static Action callback;
    public void CreateComplexLesson(string loadedText, List<AudioClip> audioClips, out List<LessonState> states, Action callback = null)
    {
        states = CreateStates(loadedText);
        AddAudioInStates(audioClips, states);
        if (callback != null)
        {
            callback();
        }
    }

    public void CreateOnlyStates(string loadedText, out List<LessonState> states, Action callback = null)
    {
        states = CreateStates(loadedText);
    }

    public void CreateLessonOnline(string path)
    {
        Singleton<LessonDownloader>.I.CreateLocation(path, GetClipsAndText);
    }

    /// <summary>
    /// The whole text is lowercased, so keywords and clip names compare in lowercase, and the first
    /// line is skipped as a header. RemoveEmptyEntries drops empty fields, which shifts later
    /// columns. Example row "3;hands;5;2;abacus;seq;false;plus;false;false;intro;12;-5" gives order
    /// 3, Hands, checkTime 5, hintTime 2, eabacus true, inline false, topic null, Plus, opType and
    /// opNum null, audioStr "intro" and operations "12" and "-5".
    /// </summary>
    static List<LessonState> CreateStates(string loadedText)
    {
        loadedText = loadedText.ToLower();
        List<LessonState> states = new List<LessonState>();
        string[] parts = loadedText.Split('\n');
        for (var iterText = 1; iterText < parts.Length; iterText++)
        {
            LessonState lesson = new LessonState();
            string[] separators = { ";" };
            string[] arParts = parts[iterText].Split(separators, StringSplitOptions.RemoveEmptyEntries);
            // Rows with fewer than two fields, such as blank lines, produce no state.
            if (arParts.Length > 1)
            {
                // A failed TryParse leaves the field at 0.
                Int32.TryParse(arParts[0], out lesson.order);
                lesson.typeAction = lesson.GetTypeAction(arParts[1]);
                if (lesson.typeAction == TypeAction.Audio)
                {
                    // With CRLF line endings the clip name is the last field, so its trailing
                    // carriage return is removed.
                    lesson.audioStr = arParts[2].Replace("\r", "");
                }
                else if (lesson.typeAction == TypeAction.Control)
                {
                    // Control rows: checkTime;topic;gameType;format;width, then operations.
                    Single.TryParse(arParts[2], out lesson.checkTime);
                    lesson.topic = arParts[3];
                    lesson.gameType = lesson.GetGameType(arParts[4]);
                    lesson.eabacus = lesson.GetFormat(arParts[5]);
                    Int32.TryParse(arParts[6], out lesson.width);
                    for (int j = 7; j < arParts.Length; j++)
                    {
                        // Trim removes a trailing carriage return or spaces from each operation.
                        lesson.operations.Add(arParts[j].Trim());
                    }
                }
                else
                {
                    Single.TryParse(arParts[2], out lesson.checkTime);
                    Single.TryParse(arParts[3], out lesson.hintTime);
                    lesson.eabacus = lesson.GetFormat(arParts[4]);
                    lesson.inline = lesson.GetType(arParts[5]);
                    lesson.topic = arParts[6] == "false" ? null : arParts[6];
                    lesson.gameType = lesson.GetGameType(arParts[7]);
                    lesson.opType = lesson.GetOpType(arParts[8]);
                    lesson.opNum = lesson.GetOpNum(arParts[9]);
                    lesson.audioStr = arParts[10];
                    for (int j = 11; j < arParts.Length; j++)
                    {
                        // Matches "set" anywhere but cuts the first three characters: "set12"
                        // becomes "12", sets setFirst, and then goes through the checks below.
                        if (arParts[j].Contains("set"))
                        {
                            arParts[j] = arParts[j].Substring(3);
                            lesson.setFirst = true;
                        }

                        if (arParts[j].Contains("nullify"))
                        {
                            // A nullify marker becomes a "0" operation.
                            lesson.operations.Add("0");
                            lesson.nullify = true;
                        }
                        else if (arParts[j].Contains("hide"))
                        {
                            lesson.hide = true;
                        }
                        else if (arParts[j].Contains("error"))
                        {
                            // "error3" becomes "3", so errorOrder is 3. The marker itself is not
                            // added as an operation.
                            arParts[j] = arParts[j].Substring(5);
                            Int32.TryParse(arParts[j], out lesson.errorOrder);
                        }
                        else if (arParts[j] != "\r")
                        {
                            lesson.operations.Add(arParts[j]);
                        }
                    }
                }
                states.Add(lesson);
            }
        }
        return states;
    }

    /// <summary>
    /// Links each state whose audioStr is not "false" to the first clip with that name. If no clip
    /// matches, it logs, shows and throws, naming the 1-based key. With an empty clip list the
    /// inner loop never runs, so no error is raised and clip stays null.
    /// </summary>
    static void AddAudioInStates(List<AudioClip> audioClips, List<LessonState> states)
    {
        for (var iterState = 0; iterState < states.Count; iterState++)
        {
            if (states[iterState].audioStr != "false")
            {

                for (var iterAudio = 0; iterAudio < audioClips.Count; iterAudio++)
                {
                    var clip = audioClips[iterAudio];
                    if (clip.name == states[iterState].audioStr)
                    {
                        states[iterState].clip = clip;
                        break;
                    }
                    if (iterAudio == audioClips.Count - 1 && states[iterState].clip == null)
                    {
                        //по идее есть ошибки в csv или нет нужного файла
                        DebugEx.LogError($"Аудио {states[iterState].audioStr} в ключе {iterState + 1} нет в папке");
                        Singleton<UILessonPanel>.I.ShowErrorText($"Аудио {states[iterState].audioStr} в ключе {iterState + 1} нет в папке");
                        throw new Exception($"Аудио {states[iterState].audioStr} в ключе {iterState + 1} нет в папке");
                    }
                }
            }
        }
        callback?.Invoke();
    }

    void GetClipsAndText(string path)
    {

        // Reads the script that CreateLocation stored on the downloader just before invoking this
        // callback.
        string loadedText = Singleton<LessonDownloader>.I.text;
        // Writes straight into LessonsController's states. LoadAudioFiles later passes this same
        // list back to AddAudioInStates.
        CreateOnlyStates(loadedText, out Singleton<LessonsController>.I.states);

        // Names may repeat. DownloadAudioCoroutine downloads each distinct name once.
        IEnumerable<string> names = Singleton<LessonsController>.I.states.Where(n => n.audioStr != "false").Select(n => n.audioStr);

        Singleton<LessonDownloader>.I.DownloadAudio(path, names.ToList(), AddAudioInStates);
    }
}
