/*
 * Shows a popup inside a LeanWindow with a bold title, a smaller message and an icon for the
 * abacus state. Show does nothing unless ESManager allows popups or test mode is on. It can
 * schedule an automatic close. OnClick closes the window and runs the callback stored by the
 * latest Show.
 */
using System;
using Lean.Gui;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using AR.Utils;

namespace MelraRa.UI
{
    public class ESNotification : MonoBehaviour
    {
        public LeanWindow leanWindow;
        public Image stateImage;
        public Text messageText;
        public Sprite notFoundSprite;
        public Sprite connectedSprite;

        private Action _callback;

        public void OnClick()
        {
            leanWindow.TurnOff();
            _callback?.Invoke();
        }

        public void Show(string title, string message, AbacusState abacusState, Action callback = null,
            float time = 0)
        {
            if (!ESManager.I.ShowPopups && !DevConfig.IsTestMode) return;

            // Example: time = 3 turns the window off after 3 seconds and deactivates the object at
            // 4, giving the close animation a second to finish.
            if (time > 0)
            {
                ESManager.I.Invoke(() => { leanWindow.TurnOff(); }, time);
                ESManager.I.Invoke(() => { gameObject.SetActive(false); }, time + 1);
            }

            // Each call replaces the stored callback, so only the latest one runs on click.
            _callback = callback;

            messageText.text = "<b>" + title + "</b>"
                                         + "\n<size=16>"
                                         + message + "</size>";
            gameObject.SetActive(true);
            leanWindow.TurnOn();
            // Clearing first leaves no icon for None or any state without a matching case.
            stateImage.sprite = null;
            switch (abacusState)
            {
                case AbacusState.NotFound:
                    stateImage.sprite = notFoundSprite;
                    break;
                case AbacusState.Connected:
                    stateImage.sprite = connectedSprite;
                    break;
                case AbacusState.None:
                    break;
            }

            DebugEx.Log(title + ": " + message);
        }
    }
}
