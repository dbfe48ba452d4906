/*
 * First step of a card transfer, where the user enters the card number. CheckCard keeps only
 * digits and regroups them with spaces. OnGUI enables Next only at a fixed length. ToNext asks
 * BankUIManager to validate the number before opening the amount page.
 */
using System.Linq;
using AR.Utils;
using MelraRa.Helpers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Bank
{
	internal class TransactionAccPage : UIPage
	{
		public TMP_InputField inputField;
		public Button nextButton;

		private string _prevValue;
		private string _prevText;

		/// <summary>
		/// Makes CheckCard return early while it assigns inputField.text itself, in case that
		/// assignment invokes CheckCard again.
		/// </summary>
		private bool _block;

		public override void Show()
		{
			base.Show();

			inputField.readOnly = QuavivexAppSettings.IsMobile;
			inputField.interactable = !QuavivexAppSettings.IsMobile && true;
		}

		private void OnGUI()
		{
			// Requires exactly 19 characters of text, separating spaces included.
			nextButton.interactable = inputField.text.Length == 19;
		}

		public override void ToNext()
		{
			if (BankUIManager.I.CheckCardNumber(inputField.text))
				BankUIManager.I.ShowPage<TransactionAmountPage>();
		}

		public void CheckCard()
		{
			if (_block) return;
          
            if (string.IsNullOrEmpty(inputField.text))
            {
                inputField.text = string.Empty;
                return;
            }

			var newText = new string(inputField.text.Where(c => char.IsNumber(c)).ToArray());
          
            var textFormatted = new string(newText.DelimitWith(' ', 4).ToArray());
				
            if (inputField.text != textFormatted)
            {
					_block = true;
                inputField.text = textFormatted;
					_block = false;
					
					// When digits were added rather than removed, the caret moves one place
					// forward to step over an inserted space. Typing a fifth digit turns "12345"
					// into "1234 5", and without this step the caret would sit before the last
					// digit.
					if (_prevText != null && newText.Length >= _prevText.Length)
					{
						inputField.stringPosition++;
					}
            }

            _prevText = newText;
		}

    }
}
