/*
 * Holds the current player's answer counters and the PlayerPrefs keys they are saved under. Keys
 * combine today's short date, the user name and settings, so each combination has its own record,
 * while the day key uses only date, name and calculate. Awake removes every listed key when the
 * stored "AnotherDay" date is not today, and Start then records today. SetData or the setters must
 * run before SetSaveKey, which registers keys in _listKeys for SaveKeys to persist.
 */
using System;
using System.Collections.Generic;
using Utils;
using UnityEngine;

public class NewDataStat : Singleton<NewDataStat>
{
  public string _dayToday;
  public string _dayTemp;
  private string _name;
  private int _calculate;
  private int _gameType;
  private int _digits;
  private float _speed;
  [NonSerialized] public float _rightAnswersinGame;
  [NonSerialized] public float _allAnswersinGame;
  private float _rightAnswersinDay;
  private float _allAnswersinDay;
  public string _key;
  private string _keyTemp;
  private string _keyForSaves;
  [NonSerialized] public string _keyForDay;
  public List<string> _listKeys;
  public LoadData _loadData;
  public SaveData _saveData;
  public Session _session;
  /// <summary>
  /// Stays true until the first SetSaveKey, so setting the first key is never treated as a game
  /// change in CheckKey.
  /// </summary>
  private bool _firstHW = true;

  public string UserName { get => _name; set => _name = value; }
  public int Calculate { get => _calculate; set => _calculate = value; }
  public int GameType { get => _gameType; set => _gameType = value; }
  public int Digits { get => _digits; set => _digits = value; }
  public float Speed { get => _speed; set => _speed = value; }
  public float RightAnswersInDay { get => _rightAnswersinDay; set => _rightAnswersinDay = value; }
  public float AllAnswersInDay { get => _allAnswersinDay; set => _allAnswersinDay = value; }

  void Awake()
  {
    _dayToday = DateTime.Today.ToShortDateString();
    _dayTemp = PlayerPrefs.GetString("AnotherDay");

    // When the last stored date differs from today, each key in "AllKeys" and the list itself are
    // deleted, so no record from an earlier day survives.
    if (_dayToday != _dayTemp)
    {
      foreach (var key in PlayerPrefsX.GetStringArray("AllKeys"))
      {
        PlayerPrefs.DeleteKey(key);
      }

      PlayerPrefs.DeleteKey("AllKeys");
    }
  }

  public override void Start()
  {
    PlayerPrefs.SetString("AnotherDay", DateTime.Today.ToShortDateString());
  }

  public void ClearData()
  {
    Digits = 0;
    Speed = 0;
  }

  public void SetSaveKey(bool checkKey = false, bool checkSaves = true)
  {
    // For name "user", calculate 1, game type 2, digits 3 and speed 0.5 the key is
    // "<date>_user_1_2_3_0.5"; the date and float text follow the current culture.
    _key = DateTime.Today.ToShortDateString() +
           "_" + _name +
           "_" + _calculate +
           "_" + _gameType +
           "_" + _digits +
           "_" + _speed;
    _keyForDay = DateTime.Today.ToShortDateString() +
                  "_" + _name +
                  "_" + _calculate;

    // CheckKey compares the new _key with _keyTemp, so _keyTemp may only be updated after it runs,
    // as done below.
    if (checkSaves) { CheckSaves(); }
    if (checkKey) { CheckKey(); }

    _keyTemp = _key;
    _firstHW = false;
  }

  public void SetData(string userName, int calculate, int gameType, int digits, float speed)
    {
      UserName = userName;
      Calculate = calculate;
      GameType = gameType;
      Digits = digits;
      Speed = speed;
    }

  public void SetSpeed(float speed)
  {
    Speed = speed;
  }

  public void SetDigits(int digits)
  {
    Digits = digits;
  }

  /// <summary>
  /// Overwrites the day totals: 7 correct and 3 incorrect give 7 right out of 10.
  /// </summary>
  public void SetAnswers(int correctAnswers, int incorrectAnswers)
  {
    _rightAnswersinDay = correctAnswers;
    _allAnswersinDay = correctAnswers + incorrectAnswers;
  }

  public void CheckKey()
  {
    // Stored game totals are reloaded only when the key changed since the previous SetSaveKey and
    // this is not the first call; with nothing stored the game counters restart at 0.
    if (_key != _keyTemp && !_firstHW)
    {
      DebugEx.Log("Сменил игру");
      _loadData.LoadInfo();

      if (_loadData._listInGameFloat.Count != 0)
      {
        DebugEx.Log("Загруженные данные не равны 0");
      }
      else
      {
        _rightAnswersinGame = 0;
        _allAnswersinGame = 0;
      }
    }
  }

  /// <summary>
  /// Rebuilds only the day key for another calculate value, leaving _key and _keyTemp unchanged.
  /// </summary>
  public void SetSaveKey(int calculate)
  {
    _keyForDay = DateTime.Today.ToShortDateString() +
                  "_" + _name +
                  "_" + calculate;
  }

  /// <summary>
  /// A correct answer raises all four counters; a wrong one raises only the two totals.
  /// </summary>
  public void IncrementResult(bool isCorrect)
  {
    if (isCorrect)
    {
      _rightAnswersinDay++;
      _allAnswersinDay++;
      _rightAnswersinGame++;
      _allAnswersinGame++;
      return;
    }

    _allAnswersinDay++;
    _allAnswersinGame++;
  }

  public void SaveKeys()
  {
    PlayerPrefsX.SetStringArray("AllKeys", _listKeys.ToArray());
  }

  private void CheckSaves()
  {
    // The Contains checks keep each key once in the list however often SetSaveKey runs.
    if (!_listKeys.Contains(_key))
    {
      _listKeys.Add(_key);
    }
    if (!_listKeys.Contains(_keyForDay))
    {
      _listKeys.Add(_keyForDay);
    }
  }
}
