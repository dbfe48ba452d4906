/*
 * Shows a countdown as a radial fill and as formatted text, and mirrors that text onto the prime
 * controller's timer label when one exists. SchoolType groups objects tied to a mode so they can
 * be switched on or off together.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace School
{
    [System.Serializable]
    public class SchoolType
    {
        public Mode mode;
        public GameObject[] objects;

        public void SetActive(bool flag)
        {
            for(int i = 0; i < objects.Length; i++) {
                objects[i].SetActive(flag);
            }
        }
    }

    public class TimerView : MonoBehaviour
    {
        public Image timerImage;
        public Image seqTimerImage;
        public GameObject pause;
        public Text timerText;
        public TextMeshProUGUI homeworkTimerText;
        public GameObject timer;

        void Start()
        {
            // Takes the homework label from the prime controller's timer panel, replacing any
            // label assigned in the inspector.
            if (Singleton<UIPrimeController>.I?.timerPanel != null)
            {
                homeworkTimerText = Singleton<UIPrimeController>.I?.timerPanel.timerLabel;
            }
        }

        public void Pause(bool flag)
        {
            pause.SetActive(flag);
            timer.SetActive(!flag);
        }

        public void SetTime(float time, float maxTime)
        {
            if (time > maxTime)
            {
                time = maxTime;
            }
            // The time is capped at maxTime, so the fill never drops below zero. For example, time
            // 30 with maxTime 120 gives a fill of 0.75.
            timerImage.fillAmount = 1f - time / maxTime;
            // The displayed value is the remaining time plus all homework playtime. For example,
            // 120 - 30 with a playtime of 0 formats 90.
            var timeStamp = SorobanUtility.FormatTime(maxTime + Api.HomeworkApi.AllHomeworkPlaytime - time);
            timerText.text = timeStamp;
            if (homeworkTimerText != null)
            {
                homeworkTimerText.text = timeStamp;
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void SetSeqTime(float value)
        {
            seqTimerImage.fillAmount = value;
        }
    }
}
