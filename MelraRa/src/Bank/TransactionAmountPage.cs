/*
 * Second transfer step: amount entry. Next is enabled only for a positive integer. ToNext checks
 * the balance, hides the input and opens the note page.
 */
using AR.Utils;
using MelraRa.Helpers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bank
{
	internal class TransactionAmountPage : UIPage
	{
		public TMP_InputField inputField;
		public Button nextButton;

		public override void Show()
		{
			base.Show();

			inputField.readOnly = QuavivexAppSettings.IsMobile;
			inputField.interactable = !QuavivexAppSettings.IsMobile && true;
		}

		private void OnGUI()
		{
			nextButton.interactable = inputField.text.Length > 0 && int.TryParse(inputField.text, out var result) &&
									  result > 0;
		}

		public override void ToNext()
		{
			var inputAmount = 0;
			// Reads the field through BankUIManager's page instance. Text that does not parse
			// leaves 0, and 0 is what CheckBalance then receives.
			int.TryParse(BankUIManager.I.GetPage<TransactionAmountPage>().inputField.text.Trim(), out inputAmount);

			if (!BankUIManager.I.CheckBalance(inputAmount)) return;

			BankUIManager.I.ShowInput(false);
			BankUIManager.I.ShowPage<TransactionNotePage>();
		}
	}
}
