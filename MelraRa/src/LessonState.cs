/*
 * One parsed step of a lesson script: its type, operations and timings, display flags, statistics
 * labels, and the AudioClip linked by name. During parsing the Get methods map CSV keywords to
 * enum, bool or string values. On an unknown keyword, GetTypeAction, GetFormat, GetType, GetOpType
 * and GetOpNum log, show the error on the lesson panel and throw; GetGameType only logs. Play
 * hands the step to LessonsController according to its type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils;

/// <summary>
/// Из csv файла заносятся данные сюда. Таков порядок хранения имен в csv файле.
/// В каждом ключе аудиофайл,множество действий или хендз(в идеале так).Ключ это последовательность
/// подхода к вычислениям-действие,микрофон,абакус.
/// </summary>
[Serializable]
public class LessonState
{
    public AudioClip clip;
    public TypeAction typeAction;
    public int order;
    public List<string> operations = new List<string>();
    public float checkTime;
    public float hintTime;
    public bool eabacus;
    public bool inline;
    public int errorOrder;
    /// <summary>
    /// "false" means no clip. AddAudioInStates skips such states, and GetClipsAndText does not
    /// request audio for them.
    /// </summary>
    public string audioStr = "false";
    public bool setFirst;
    public bool nullify;
    public bool hide;

    [Header("Для Статистики: ")] public string topic;
    public GameType gameType;
    public string opType;
    public string opNum;

    //Для контрольного вопроса.
    [Header("Для контрольного вопроса: ")]
    public int width = 1;

    internal int index = 0;

    public void Play()
    {
        switch (typeAction)
        {
            // Abacus and AbacusE go to the same handler.
            case TypeAction.Abacus:
                Singleton<LessonsController>.I.Abacus();
                break;
            case TypeAction.AbacusE:
                Singleton<LessonsController>.I.Abacus();
                break;
            case TypeAction.Hands:
                Singleton<LessonsController>.I.Hands();
                break;
            case TypeAction.Mind:
                Singleton<LessonsController>.I.Mind();
                break;
            case TypeAction.Audio:
                Singleton<LessonsController>.I.Audio();
                break;
            case TypeAction.Control:
                Singleton<LessonsController>.I.Control();
                break;
        }
    }

    /// <summary>
    /// Only Hands steps build a result; otherwise null is returned. It uses the part before ':' of
    /// each operation, and non-negative terms after the first get a "+": "12:x", "-5", "3" gives
    /// "12-5+3".
    /// </summary>
    public string GetExampleForHands()
    {
        string example = null;
        for (var i = 0; i < operations.Count; i++)
        {
            var parts = operations[i].Split(':');
            if (typeAction == TypeAction.Hands)
            {
                if (parts[0].Contains("-"))
                {
                    example += parts[0];
                }
                else
                {
                    if (i != 0)
                    {
                        example += "+" + parts[0];
                    }
                    else
                    {
                        example += parts[0];
                    }
                }
            }
        }
        return example;
    }


    /// <summary>
    /// Length of the longest operation, not counting a minus sign, and at least 1: "-125" and "42"
    /// give 3. Any other characters are counted too.
    /// </summary>
    public int GetDigits()
    {
        var digits = 1;
        foreach (var operation in operations)
        {
            var dig = operation.Length;
            if (operation.Contains("-"))
            {
                dig--;
            }
            digits = dig > digits ? dig : digits;
        }
        return digits;
    }

    public TypeAction GetTypeAction(string title)
    {
        // An unknown title reaches ShowError, which throws, so this default is only kept for a
        // listed title.
        TypeAction type = TypeAction.Hands;
        switch (title)
        {
            case "hands": type = TypeAction.Hands; break;
            case "abacus": type = TypeAction.Abacus; break;
            case "abacuse": type = TypeAction.AbacusE; break;
            case "mind": type = TypeAction.Mind; break;
            case "audio": type = TypeAction.Audio; break;
            case "control": type = TypeAction.Control; break;
            default:
                ShowError("title", title);
                break;
        }

        return type;
    }
    /// <summary>
    /// "abacus" gives true and "mind" gives false; any other value throws.
    /// </summary>
    public bool GetFormat(string value)
    {
        if (value != "abacus" && value != "mind")
        {
            ShowError("format", value);
            throw new Exception($"Неправильный format {value} в ключе {order}");
        }
        if (value == "abacus")
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// "string" gives true and "seq" gives false; any other value throws.
    /// </summary>
    public bool GetType(string value)
    {
        if (value != "seq" && value != "string")
        {
            ShowError("type", value);
            throw new Exception($"Неправильный type {value} в ключе {order}");
        }
        if (value == "string")
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Both "false" and an unknown value leave PlusMinus, and an unknown value is only logged.
    /// </summary>
    public GameType GetGameType(string game_type)
    {
        GameType type = GameType.PlusMinus;
        switch (game_type)
        {
            case "ded": type = GameType.Ded; break;
            case "guessnumber": type = GameType.GuessNumber; break;
            case "map": type = GameType.Map; break;
            case "minus": type = GameType.Minus; break;
            case "multiply": type = GameType.Multiply; break;
            case "plusminus": type = GameType.PlusMinus; break;
            case "plus": type = GameType.Plus; break;
            case "olympic": type = GameType.Olympic; break;
            case "false": break;
            default: DebugEx.LogError("Неправильный game_type"); break;
        }

        return type;
    }
    /// <summary>
    /// "false" becomes null.
    /// </summary>
    public string GetOpType(string value)
    {
        if (value == "symmetry" || value == "rounding" || value == "false")
        {
            if (value == "false")
            {
                value = null;
            }

            return value;
        }

        ShowError("opType", value);
        return null;
    }
    public string GetOpNum(string value)
    {
        if (value == "fifty" || value == "hundred" || value == "false")
        {
            if (value == "false")
            {
                value = null;
            }
            return value;
        }
        ShowError("opNum", value);
        return null;
    }
    /// <summary>
    /// Always throws after logging and showing the message, so the return statements after its
    /// calls are never reached.
    /// </summary>
    void ShowError(string parameter, string value)
    {
        DebugEx.LogError($"Неправильный {parameter} {value} в ключе {order}");
        Singleton<UILessonPanel>.I.ShowErrorText($"Неправильный {parameter} {value} в ключе {order}");
        throw new Exception($"Неправильный {parameter} {value} в ключе {order}");
    }
}
