/*
 * Shows a timer label over a background that is half-transparent black when shown and invisible
 * otherwise. Init sets the mode and clears the label, and Update rewrites the text each frame from
 * Session's AutoHWTimer, but only under the old API.
 */
using TMPro;

using UnityEngine;
using UnityEngine.UI;

public class UITimerPanel : MonoBehaviour
{
    public TextMeshProUGUI timerLabel;

    private bool show;

    public void Init(bool show)
    {
        this.show = show;
        if (show)
        {
            GetComponent<Image>().color = new Color(0, 0, 0, 0.5f);
        }
        else
        {
            GetComponent<Image>().color = new Color(0, 0, 0, 0);
        }
        timerLabel.text = string.Empty;
    }

    private void Update()
    {
        if (Session.IsOldApi)
        {
            if (show)
            {
                timerLabel.text = SorobanUtility.TimeFormatter(Singleton<Session>.I.AutoHWTimer);
            }
        }
    }
}
