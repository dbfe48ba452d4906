/*
 * List entry for one connection target. SetData shows the string, names the GameObject after it
 * and wires the button so that a click runs ConnectToMac with that string.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace MelraRa.UI
{
    public class MacListItem : MonoBehaviour
    {
        public Text macText;
        [SerializeField] private Button button;

        public void SetData(string str)
        {
            macText.text = str;
            gameObject.name = str;
            button.onClick.AddListener(() => ConnectToMac(str));
        }

        /// <summary>
        /// Starts the connection, stores the string as the last config, shows the connecting state,
        /// then hides the shared background.
        /// </summary>
        public void ConnectToMac(string str)
        {
            DebugEx.Log("ConnectToMac: " + str);
            ESManager.I.ConnectByMac(str);
            ESConfig.UpdateLastConfig(str);
            ESManager.I.ShowConnecting();

            UIController.I.BG.SetActive(false);
        }

        void SaveWifi(string str)
        {
            ESConfig.UpdateLastConfig(str);
            PlayerPrefs.Save();
        }
    }
}
