/*
 * Draws one pupil's result row. SetData binds a ResultStore and registers this row as its view, so
 * later store updates call UpdateView, which runs SetData again. SetValues fills only the name and
 * connection status for a row that has no result yet. The battery and Wi-Fi icons are set through
 * the callback.
 */
using MelraRa;
using TMPro;
using TeacherPro.Lessons;
using TeacherPro.Panels;
using UnityEngine;
using UnityEngine.UI;

namespace TeacherPro.UIPrefabs {
    public class UIResultStore : MonoBehaviour
    {
        public Image bg;
        public TextMeshProUGUI numText;
        public TextMeshProUGUI studentText;
        public TextMeshProUGUI speedText;
        public TextMeshProUGUI actionsText;
        public TextMeshProUGUI answerText;
        public TextMeshProUGUI abacusStatusText;
        public GameObject icons;
        public Image batteryImg;
        public Image wifiImg;

        public TextMeshProUGUI errorStringText;

        [SerializeField] Sprite[] batteryColors;
        [SerializeField] Color32[] wifiColors;

        [SerializeField] Color correctColor;
        [SerializeField] Color errorColor;

        public ResultStore _result = null;
        [System.NonSerialized]
        public bool colored = false;
        public bool correctValue = false;
        
        /// <summary>
        /// With isEndLesson, the answer column shows correctNum and the mistakes column shows only
        /// a count. Refreshes through UpdateView always use the per-example layout.
        /// </summary>
        public void SetData(ResultStore result, bool isEndLesson = false)
        {
            _result = result;
            result.SetView(this);
            SetStudentName(result.student);
            SetSpeed(result.speed);
            actionsText.text = result.actions.ToString();
            answerText.text = isEndLesson ? result.correctNum.ToString() : result.answer.ToString();
            SetColor(result.isCorrect);
            if (string.IsNullOrEmpty(result.mistakesText)
                || isEndLesson) {
                errorStringText.text = result.mistakes > 0 ? result.mistakes.ToString() : string.Empty;
            } else {
                errorStringText.text = result.mistakesText;
            }
            // For in-mind results with mistakes, the in-mind text replaces the per-step text.
            if (!isEndLesson && result.inMind && result.inMindMistakes > 0) {
                errorStringText.text = result.inMindMistakesText;
            }
            UpdateConnectionStatus();
        }

        public void SetValues(ResultStore currStat) {
            _result = currStat;
            icons.SetActive(false);
            SetStudentName(currStat.student);
            UpdateConnectionStatus();
        }

        internal void UpdateView() {
            // Passes no isEndLesson flag, so a refreshed end-of-lesson row switches to the
            // per-example columns.
            SetData(_result);
        }

        public void SetNum(int num)
        {
            numText.text = num.ToString();
        }

        public void SetStudentName(Student student)
        {
            studentText.text = student.GetName();
        }

        /// <summary>
        /// Milliseconds are shown as seconds with two decimals, so 2350 gives "2.35". A value of 0
        /// gives "-", and null formats to an empty string.
        /// </summary>
        public void SetSpeed(double? value)
        {
            if (value == 0)
            {
                speedText.text = "-";
            }
            else
            {
                speedText.text = string.Format("{0:F2}", value / 1000f);
            }
        }

        void UpdateConnectionStatus() {
            // Empty records hide both the icons and the status. Online records show the status
            // from TProApp by user_id, and device records show the battery and Wi-Fi icons
            // instead.
            if (_result.type != StatType.Empty) {
                icons.SetActive(!_result.isOnline);
                abacusStatusText.text = _result.isOnline ? TProApp.GetOnlineStatus(_result.user_id) : string.Empty;
            } else {
                icons.SetActive(false);
                abacusStatusText.text = string.Empty;
            }
        }

        public void SetBatteryAndWiFiCallback(byte batteryLevel, sbyte wifiLevel) {
            SetBatteryLevel(batteryLevel);
            SetWiFiColor(wifiLevel);
        }

        public void SetWiFiColor(sbyte wifiLevel) {
            // Higher levels pick earlier colors. For example, -25 gives the first color and -45
            // the second. Levels at -90 or below leave the color unchanged.
            if (wifiLevel > -30)
                wifiImg.color = wifiColors[0];
            else if (wifiLevel > -60)
                wifiImg.color = wifiColors[1];
            else if (wifiLevel > -90)
                wifiImg.color = wifiColors[2];
        }

        public void SetBatteryLevel(byte batteryLevel) {
            // Levels 1 to 7 map to four sprites. Level 0 or anything above 7 leaves the sprite
            // unchanged.
            switch (batteryLevel) {
                case 1:
                    batteryImg.sprite = batteryColors[0];
                    break;
                case 2:
                case 3:
                    batteryImg.sprite = batteryColors[1];
                    break;
                case 4:
                case 5:
                    batteryImg.sprite = batteryColors[2];
                    break;
                case 6:
                case 7:
                    batteryImg.sprite = batteryColors[3];
                    break;
            }
        }

        // false - красный, true - зеленый
        public void SetColor(bool correct) {
            // These flags record the last color state that was applied to the row.
            colored = true;
            correctValue = correct;
            bg.enabled = true;
            bg.color = correct ? correctColor : errorColor;
        }
    }
}
