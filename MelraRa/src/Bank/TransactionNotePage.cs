/*
 * Final transfer step. It gathers the card number and amount from the two earlier pages and the
 * note from its own field. It then sends TransferToCard while a loader is shown. On success it
 * shows a message, returns to the bank menu and refreshes the profile; otherwise it shows the
 * error.
 */
using MelraRa.Helpers;
using TMPro;
using UnityEngine;

namespace Bank
{
	internal class TransactionNotePage : UIPage
	{
		public TMP_InputField inputField;

		public override void Show()
		{
			base.Show();
			
			AtmManager.I.ShowInput(false);
		}

		public void Transfer()
		{
			var transactAcc = BankUIManager.I.GetPage<TransactionAccPage>().inputField.text.Trim();

			// The card number is validated again here before any request is sent.
			if (!BankUIManager.I.CheckCardNumber(transactAcc))
				return;

			var transactionAmount = 0;
			int.TryParse(BankUIManager.I.GetPage<TransactionAmountPage>().inputField.text.Trim(), out transactionAmount);

			var transactNote = inputField.text.Trim();

			BankUIManager.SetLoader(true);
			Api.BankApi.TransferToCard(transactionAmount, transactAcc, transactNote, response =>
			{
				BankUIManager.SetLoader(false);
				// Success needs both no error and a result of exactly 1; anything else goes to
				// ShowError.
				if (response.error == null && response.result == 1)
				{
					BankUIManager.I.Show(Session.GetLanguageString("ConfirmSuccessText"));
					BankUIManager.I.ShowPage<BankMenuPage>();
					BankUIManager.I.ProfileUpdate(true);
				}
				else
				{
					BankUIManager.I.ShowError(response.error);
				}
			});
		}
	}
}
