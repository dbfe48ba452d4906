/*
 * Acts as a settings button whose icon tracks the device connection on each OnGUI call. When the
 * selected device is connected, it shows the normal sprite with no notification. With no saved
 * ESConfig it shows the "no device" sprite, and otherwise the error sprite, both with the
 * notification on. ShowSettings opens the lesson panel's menu and abacus panel; outside the school
 * app it first switches to the lesson panel and hides its elements.
 */
using UnityEngine.UI;
using MelraRa;
using ObnoLio.UI;
using TMPro;
using UnityEngine;

public class ESButton : MonoBehaviour
{
    public TextMeshProUGUI userName;

    public Sprite noTorleLix;
    public Sprite errorTorleLix;
    public Sprite normalTorleLix;

    public Image iconImage;

    public NotificationIcon notification;

    public void OpenSettings()
    {
        ShowSettings();
    }

    public static void ShowSettings()
    {
        var lp = UIPrimeController.I.lessonPanel;

        if (lp != null)
        {
            if (!Session.IS_SCHOOL_APP)
            {
                UIPrimeController.I.GoLessonPanel();
                UILessonPanel.I.SetActiveAllElements(false);
            }

            lp.menuLeanWindow.TurnOn();
            lp.abacusPanel.Show();
        }
    }

    internal void SetUserName(string name)
    {
        this.userName.text = name;
    }

    /// <summary>
    /// OnGUI can run several times a frame; the early return avoids touching ESManager.I before an
    /// instance exists.
    /// </summary>
    void OnGUI()
    {
        if (!ESManager.CheckInstance(false))
            return;

        if (ESManager.I.IsSelectedConnected)
        {
            this.notification.SetActive(false);
            this.iconImage.sprite = this.normalTorleLix;
        }
        else if (ESConfig.LastConfig == null)
        {
            this.notification.SetActive(true);
            this.iconImage.sprite = this.noTorleLix;
        }
        else 
        {
            this.notification.SetActive(true);
            this.iconImage.sprite = this.errorTorleLix;
        }
    }
}
