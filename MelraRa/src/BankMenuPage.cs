/*
 * Bank main menu: its buttons open the shop, transfer, charge and cash pages, and Init shows a
 * customer's balance and account.
 */
using Api.Types.Bank;
using MelraRa.Helpers;
using TMPro;
using UnityEngine;
using Utils;

public class BankMenuPage : UIPage
{
    public Color32 highlightColor = new Color32(251, 236, 185, 255);
    public TMP_Text balanceText;
    public TMP_Text aacText;

    public void ShowShop()
    {
        BankUIManager.I.ShowPage<BankShopPage>();
    }

    public void ShowTransactions()
    {
        BankUIManager.I.ShowPage<Bank.TransactionAccPage>();
    }

    public void ShowCharge()
    {
        BankUIManager.I.ShowPage<Bank.ChargePage>();
    }

    public void ShowCash()
    {
        BankUIManager.I.ShowPage<Bank.CashPage>();
    }

    internal void Init(Customer customer)
    {
        BankUIManager.I.CurrentCustomer = customer;

        // A null balance shows as 0. With a balance of 120, the text is the localized label, a
        // space, then "120 SBK" in highlightColor.
        balanceText.text = Session.GetLanguageString("BalanceText")
            + " " + string.Format("{0} SBK", customer.balance ?? 0).AddColorTag(highlightColor, false);
        aacText.text = customer.acc;
    }

    public void CopyAcc()
    {
        GUIUtility.systemCopyBuffer = aacText.text;
    }
}
