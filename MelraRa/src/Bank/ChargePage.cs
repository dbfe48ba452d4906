/*
 * Sends a typed integer amount through BankApi.Charge, with no balance check, when ToNext is
 * triggered. On success the field is cleared, a success message is shown, the menu page opens and
 * the profile is refreshed; otherwise the response error is shown. OnGUI keeps the next button
 * enabled only for a positive integer.
 */
using Api;
using AR.Utils;
using MelraRa.Helpers;
using TMPro;
using UnityEngine;

namespace Bank
{
    internal class ChargePage : UIPage
    {
        public TMP_InputField inputField;
        public UnityEngine.UI.Button nextButton;

        public override void Show()
        {
            base.Show();
            inputField.readOnly = QuavivexAppSettings.IsMobile;
            inputField.interactable = !QuavivexAppSettings.IsMobile;
        }

        public override void ToNext()
        {
            base.ToNext();
            Charge();
        }

        public void Charge()
        {
            // A failed parse leaves sum at 0, which is sent as is.
            int.TryParse(inputField.text.Trim(), out var sum);
            BankUIManager.SetLoader(true);
            BankApi.Charge(sum, (response) =>
            {
                BankUIManager.SetLoader(false);
                // Success needs both no error and a true status.
                if (response.error == null && response.result.status)
                {
                    inputField.text = string.Empty;
                    Singleton<BankUIManager>.I.Show(Session.GetLanguageString("ConfirmSuccessText"));
                    Singleton<BankUIManager>.I.ShowPage<BankMenuPage>();
                    Singleton<BankUIManager>.I.ProfileUpdate();
                }
                else
                {
                    Singleton<BankUIManager>.I.ShowError(response.error);
                }
            });
        }

        public override void Hide()
        {
            base.Hide();
            // Leaving the page also turns off BankUIManager's input.
            Singleton<BankUIManager>.I.ShowInput(false);
        }

        void OnGUI()
        {
            // Example: "12" enables the button; "", "0" and "abc" disable it.
            nextButton.interactable = inputField.text.Length > 0 && int.TryParse(inputField.text, out var sum) && sum > 0;
        }
    }
}
