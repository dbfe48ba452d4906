using System.Collections.Generic;
using UnityEngine;

public class SaveData : MonoBehaviour
{
    public List<float> _listInGameFloat;
    public List<float> _listDayFloat;
    public NewDataStat _newStat;

    // Метод для сохранения информации в PlayerPrefs
    public void SaveInfo()
    {
        // The list must already hold at least four entries; the slots are overwritten in place,
        // never added, so a shorter list throws.
        _listInGameFloat[0] = _newStat.Digits;
        _listInGameFloat[1] = _newStat.Speed;
        _listInGameFloat[2] = _newStat._rightAnswersinGame;
        _listInGameFloat[3] = _newStat._allAnswersinGame;
        PlayerPrefsX.SetFloatArray(_newStat._key, _listInGameFloat.ToArray());
        SaveOnlyDayInfo();
    }

    // Метод для сохранения информации о количестве правильных ответов в течение текущего дня в PlayerPrefs
    public void SaveOnlyDayInfo()
    {
        // The list needs at least two entries; the day totals go under their own key so
        // SaveOnlyDayInfo can run without touching the per-game array.
        _listDayFloat[0] = _newStat.RightAnswersInDay;
        _listDayFloat[1] = _newStat.AllAnswersInDay;
        PlayerPrefsX.SetFloatArray(_newStat._keyForDay, _listDayFloat.ToArray());
    }
}
