/*
 * Copies saved answer counts from PlayerPrefs float arrays into the shared NewDataStat, with
 * per-game totals read under _key and per-day totals under _keyForDay, both built by
 * NewDataStat.SetSaveKey before these loads run.
 */
using System.Collections.Generic;
using Utils;
using UnityEngine;

public class LoadData : MonoBehaviour
{
  public List<float> _listInGameFloat = new List<float>();
  public List<float> _listDayFloat = new List<float>();
  public NewDataStat _newStat;

  public void LoadInfo()
  {
    _listInGameFloat.Clear();

    _listInGameFloat.AddRange(PlayerPrefsX.GetFloatArray(_newStat._key));
    DebugEx.Log("Добавили");

    // An empty array means nothing is stored for this game key, so the in-game counts are left
    // untouched here; NewDataStat.CheckKey zeroes them in that case.
    if (_listInGameFloat.Count != 0)
    {
      _newStat._rightAnswersinGame = _listInGameFloat[2];
      _newStat._allAnswersinGame = _listInGameFloat[3];
    }

    LoadOnlyDayInfo();
  }

  public void LoadOnlyDayInfo()
  {
    _listDayFloat.Clear();
    
    _listDayFloat.AddRange(PlayerPrefsX.GetFloatArray(_newStat._keyForDay));

    // The day array holds right answers at index 0 and all answers at index 1; with no stored
    // entry both day totals reset to 0.
    if (_listDayFloat.Count != 0)
    {
      _newStat.RightAnswersInDay = _listDayFloat[0];
      _newStat.AllAnswersInDay = _listDayFloat[1];
    }
    else
    {
      _newStat.RightAnswersInDay = 0;
      _newStat.AllAnswersInDay = 0;
    }
  }

  public void CheckData()
  {
    if (_listInGameFloat.Count != 0)
    {
      DebugEx.Log("Тут что-то есть");
    }
    else
    {
      DebugEx.Log("Неа");
    }
  }
}
