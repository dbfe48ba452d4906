/*
 * A debug overlay that shows one tab at a time and offers test actions: sharing Wi-Fi through an
 * Android class, reopening setup, and sending a random value to ESManager.SetColors.
 */
using MelraRa;
using Utils;
using UnityEngine;

namespace MelraRa.UI
{
    internal class DebugPanel : MonoBehaviour
    {
        public GameObject[] tabs;

        private void Start()
        {
            ActivateTab(0);
        }

        public void Toggle()
        {
            gameObject.SetActive(!gameObject.activeSelf);
        }

        public void ActivateTab(int index)
        {
            for (var i = 0; i < tabs.Length; i++)
            {
                var go = tabs[i];
                // Only the tab at index stays active. Null entries are skipped, and an index
                // outside the array deactivates every tab.
                go?.SetActive(i == index);
            }
        }

        public void ShareWiFi()
        {
            AndroidUtils.Call("com.soroban.wifihelper.TestWiFi", "ShareWiFi", "");
        }
        
        public void ShowSetup()
        {
            Hide();
            WiFiSetup.ShowSetup();
        }

        private void Hide()
        {
            gameObject.SetActive(false);
        }

        public void SendRandomNumbers()
        {
            // Random.Range with ints excludes the maximum, so the value is 0 to 999999.
            ESManager.I.SetColors(Random.Range(0, 1000000));
        }
    }
}
