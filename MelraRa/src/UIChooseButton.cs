/*
 * Toggle handlers that turn the toggle's string into the game type or digit count on NewDataStat.
 * SetSaveKey is called after the value is set so the save key reflects the new choice.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIChooseButton : MonoBehaviour
{
    public Toggle[] _togglesTypeGame;
    public string _pressedTypeGameToggle;
    public Toggle[] _togglesDigit;
    public string _pressedDigitToggle;

    public void PressedTypeGameToggle(string _pressedToggle)
    {
        _pressedTypeGameToggle = _pressedToggle;
        Singleton<NewDataStat>.I.GameType = System.Convert.ToInt32(_pressedToggle);
        Singleton<NewDataStat>.I.SetSaveKey();
    }

    public void PressedDigitToggle(string _pressedToggle)
    {
        _pressedDigitToggle = _pressedToggle;
        Singleton<NewDataStat>.I.Digits = System.Convert.ToInt32(_pressedToggle);
        Singleton<NewDataStat>.I.SetSaveKey();
    }
}
