/*
 * Detects a long press through pointer down and up calls relayed from the required EventTrigger.
 * Once a hold passes 3 seconds, or 1 second in test mode, it toggles the hidden setup.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Utils;

/// <summary>
/// Скрытая кнопка настройки, удержание 3 сек
/// </summary>
[RequireComponent(typeof(EventTrigger))]
public class HiddenSetupButton : MonoBehaviour
{
    private bool _press;
    private float _downTime;

    public void OnPointerDown()
    {
        _press = true;
        _downTime = UnityEngine.Time.realtimeSinceStartup;
    }

    public void OnPointerUp()
    {
        _press = false;
    }

    private void OnGUI()
    {
        // Measured on every OnGUI call; for example, a press at 10.0 seen at 13.2 gives 3.2.
        var timeDown = UnityEngine.Time.realtimeSinceStartup - _downTime;

        // && binds tighter than ||, so the 1-second threshold applies only when test mode is on.
        if (_press && (timeDown > 3 || DevConfig.IsTestMode && timeDown > 1))
        {
            // Clearing the flag first means a single hold toggles the setup only once, even though
            // OnGUI keeps running.
            _press = false;
            ToggleSetup();
        }
    }

    public void ToggleSetup()
    {
        DevHelpers.HiddenSetup.I?.ToggleSetup();
    }
}
