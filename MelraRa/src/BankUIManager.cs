/*
 * Controls the bank UI pages and their shared state: the loader, header balance and VIP mark, cart
 * icon, on-screen keyboard and the cached store and cart product lists. Customer data arrives
 * through API callbacks, and CustomerUpdate shows the menu for an existing customer. Once a
 * customer is known, every ShowPage call may start a profile refresh, at most once per three
 * seconds. Cart data is either reloaded through the cart page or fetched only for the icon. ATM
 * keypad presses are routed through SetButtonValue to whichever input page is current.
 */
using System;
using System.Collections.Generic;

using Api.Types;
using Api.Types.Bank;

using MelraRa.Helpers;
using MelraRa.UI;

using JetBrains.Annotations;

using TMPro;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Utils;

using static Bank.CartManager;

public class BankUIManager : PagesController<BankUIManager>
{
    public Animator animator;
    public GameObject loader;
    public GameObject cartIndicator;
    public TMP_Text cartIndicatorText;
    public TMP_Text balanceText;
    public GameObject vipText;
    public Material vipMaterial;
    public Material defaultButtonMaterial;
    public GameObject keyboard;

    private readonly Bank.CartManager cartManager = new Bank.CartManager();

    /// <summary>
    /// Realtime seconds when the last profile request was sent; 0 makes the next CheckProfileUpdate
    /// refresh at once.
    /// </summary>
    private float _lastProfileUpdate;
    private List<CartProduct> productInCart;
    private List<Product> productInStore;

    [CanBeNull]
    public List<CartProduct> ProductInCart
    {
        get => productInCart;
        // Setting either product list refreshes the cart buttons of every ProductUI child,
        // inactive ones included.
        internal set
        {
            productInCart = value;
            UpdateProducts();
        }
    }

    internal List<Product> ProductInStore
    {
        get
        {
            return productInStore;
        }
        set
        {
            productInStore = value;
            UpdateProducts();
        }
    }

    [NonSerialized]
    public Customer CurrentCustomer;

    public static void SetLoader(bool flag)
    {

        I.loader.SetActive(flag);
    }

    public override void Start()
    {
        base.Start();
        ShowStartPage();

        UpdateCartIcon(0);
        // It is unsubscribed in OnDestroy so the static event stops calling this manager after it
        // is destroyed.
        Session.OnLanguageChange += OnLanguageChange;
    }

    private void OnDestroy()
    {
        Session.OnLanguageChange -= OnLanguageChange;
    }

    public override void ShowStartPage()
    {      
        base.ShowStartPage();

        // Without a Session, the start page stays as it is and no customer request is sent.
        if (Session.CheckInstance())
        {
            CustomerUpdate();
        }
    }

    private void OnLanguageChange()
    {
        foreach (var item in GetComponentsInChildren<Bank.ProductUI>(true))
        {
            item.UpdateLang();
        }

        GameHelper.UpdateTextLanguage(gameObject);
    }

    private void UpdateProducts()
    {
        foreach (var item in GetComponentsInChildren<Bank.ProductUI>(true))
        {
            item.UpdateCartButton();
        }
    }

    public override void ShowPage(UIPage page)
    {
        // Leaving a refresh page clears its loaded flag, except when a ProductView opens on top of
        // it.
        if (_currentPage != null && _currentPage is Bank.UIRefreshPage && !(page is Bank.ProductView))
        {
            (_currentPage as Bank.UIRefreshPage).loaded = false;
        }

        base.ShowPage(page);

        // The header balance is hidden on the login page, which is matched by name, and on the
        // menu, which shows its own balance.
        if (_currentPage != null && (_currentPage.name == "LoginPage" || _currentPage is BankMenuPage))
        {
            balanceText.gameObject.SetActive(false);
        }
        else
        {
            balanceText.gameObject.SetActive(true);
        }

        CheckProfileUpdate();
    }

    public void CustomerUpdate(bool showLoading = true)
    {
        if (showLoading) SetLoader(true);

        Api.BankApi.CheckExistCustomer(checkResult =>
        {
            // With no customer, only the loader is hidden and the current page stays.
            if (checkResult?.customer == null)
            {
                SetLoader(false);
                return;
            }

            SetLoader(false);

            UpdateBalanceAndVip(checkResult.customer);

            // Init sets CurrentCustomer, so the ShowPage that follows passes CheckProfileUpdate
            // and, on the first run, requests the profile as well.
            var page = GetPage<BankMenuPage>();
            page.Init(checkResult.customer);

            ShowPage(page);

            // Passing true fetches only the cart icon, unless the cart page is active.
            CartUpdate(true);
        });
    }

    public void ProfileUpdate(bool showLoading = true)
    {
        if (showLoading) SetLoader(true);
        // The time is stamped when the request is sent, not when it answers, so calls within three
        // seconds are skipped even while the first one is still pending.
        _lastProfileUpdate = Time.realtimeSinceStartup;

        Api.BankApi.GetProfile(result =>
        {
            // The API's current customer is replaced even by a null result; the page and header
            // update only for a non-null one.
            Api.BankApi.CurrentCustomer = result;

            SetLoader(false);
            if (result != null)
            {
                UpdateBalanceAndVip(result);
                GetPage<BankMenuPage>().Init(result);
            }
        });

        // This runs right away, beside the profile request: a full cart reload when the cart page
        // is current, otherwise only the icon.
        CartUpdate(!(_currentPage is Bank.CartPage));
    }

    private void UpdateBalanceAndVip(Customer customer)
    {
        balanceText.text = $"{customer.balance ?? 0} SBK";
        vipText.SetActive(customer.isvip == true);
    }

    public void CheckProfileUpdate()
    {
        if (CurrentCustomer == null)
        {
            return;
        }

        // Example: a last request at 10.0 s and a current time of 12.5 s give 2.5, so the refresh
        // is skipped; at 13.0 s it runs.
        if (_lastProfileUpdate == 0 || Time.realtimeSinceStartup - _lastProfileUpdate >= 3f)
        {
            ProfileUpdate(false);
        }
    }

    public void ForceCheckProfileUpdate()
    {
        _lastProfileUpdate = 0;
        ProfileUpdate();
    }

    public void CartUpdate()
    {
        CartUpdate(false);
    }

    public void CartUpdate(bool iconOnly)
    {
        // An open cart page always gets a full reload, which goes through CartPage.UpdateData
        // instead of GetCart.
        if (CheckActive<Bank.CartPage>()) iconOnly = false;

        if (!iconOnly)
        {
            GetPage<Bank.CartPage>().UpdateData();
            return;
        }

        Api.BankApi.GetCart(x => ProductsLoaded(x));
    }

    private void ProductsLoaded(List<CartProduct> list)
    {
        // A failed cart request keeps the previous list and icon.
        if (list == null)
        {
            return;
        }

        ProductInCart = list;
        Bank.CartManager.I.UpdateCartIcon();
    }

    [UsedImplicitly]
    public void OnLogin()
    {
        SetLoader(true);

        Api.BankApi.Registration(regResult =>
        {
            SetLoader(false);

            if (regResult != null)
            {
                GetPage<BankMenuPage>().Init(regResult.customer);
                this.ShowPage<BankMenuPage>();
            }
            else
            {
                Show(Session.GetLanguageString("error_request"));
            }
        });
    }

    public void UpdateCartIcon(int value)
    {
        cartIndicator.SetActive(value > 0);
        cartIndicatorText.text = value.ToString();
    }

    public void ShowCart()
    {
        GetPage<Bank.CartPage>().loaded = false;
        ShowPage<Bank.CartPage>();
    }

    internal static void Confirm(string text, Action yesCallback)
    {
        // The cancel action does nothing. Without a UIPrimeController, the action runs with no
        // confirmation.
        if (UIPrimeController.CheckInstance())
        {
            UIPrimeController.GoConfirmPanel(yesCallback, () => { }, text);
        }
        else
        {
            yesCallback?.Invoke();
        }
    }

    internal void Show(string text)
    {
        if (Singleton<PopupController>.CheckInstance())
        {
            PopupController.I.Show(text, 1.5f);
        }
        else
        {
            Utils.DebugEx.Log(text.AddColorTag(Color.green, true));
        }
    }

    internal void ShowError([CanBeNull] BankApiError error)
    {
        Show(BankApiError.GetLocalizedErrorText(error));
    }

    internal void HideDetailView()
    {
        // This acts only while a product view is open, and returns to the page that view recorded
        // as previous.
        if (CheckActive<Bank.ProductView>())
        {
            var page = GetPage<Bank.ProductView>();
            ShowPage(page.GetPreviousPage());
        }
    }

    public void SetVisibleInput(bool isVisible)
    {
        keyboard.SetActive(isVisible);
    }

    internal void SetButtonValue(ButtonATM.TypeButton typeButton, int valueButton = 0)
    {
        // Only these five pages have a keypad field. On any other page edits are ignored, though
        // Entry and TransferMoney still act.
        TMP_InputField inputField = null;

        switch (_currentPage)
        {
            case Bank.TransactionAccPage transactionAccPage:
                inputField = transactionAccPage.inputField;
                break;
            case Bank.TransactionAmountPage transactionAmountPage:
                inputField = transactionAmountPage.inputField;
                break;
            case Bank.TransactionNotePage transactionNotePage:
                inputField = transactionNotePage.inputField;
                break;
            case Bank.ChargePage chargePage:
                inputField = chargePage.inputField;
                break;
            case Bank.CashPage cashPage:
                inputField = cashPage.inputField;
                break;
        }
         
        bool isEntry = false;
        switch (typeButton)
        {
            case ButtonATM.TypeButton.Number:
                // Digits past the field's characterLimit are dropped; a limit of 0 means none.
                if (inputField != null && (inputField.characterLimit <= 0 || inputField.text.Length < inputField.characterLimit))
                {
                    // The digit is appended as text, so "12" with value 3 becomes "123".
                    inputField.text += valueButton;
                }
                break;
            case ButtonATM.TypeButton.Clear:
                if (inputField != null) inputField.text = string.Empty;
                break;
            case ButtonATM.TypeButton.Paste:
                if (inputField != null) inputField.text = GUIUtility.systemCopyBuffer;
                break;
            case ButtonATM.TypeButton.Entry:
                // Entry advances only from the transfer account, amount, charge and cash pages,
                // and only while their next button is interactable; the note page is not handled.
                if (_currentPage is Bank.TransactionAccPage transactionAccPage1 && transactionAccPage1.nextButton.interactable)
                    isEntry = true;

                else
                if (_currentPage is Bank.TransactionAmountPage transactionAmountPage1 && transactionAmountPage1.nextButton.interactable)
                    isEntry = true;

                else
                if (_currentPage is Bank.ChargePage chargePage1 && chargePage1.nextButton.interactable)
                    isEntry = true;
                else
                if (_currentPage is Bank.CashPage cashPage1 && cashPage1.nextButton.interactable)
                    isEntry = true;
                break;
            case ButtonATM.TypeButton.TransferMoney:
                {
                    // The keypad is hidden in any case, but the menu opens only once a customer is
                    // known.
                    ShowInput(false);
                    var page = GetPage<BankMenuPage>();
                    if (CurrentCustomer != null)
                        ShowPage(page);
                }
                break;
        }

        if (isEntry) _currentPage.ToNext();
    }

    internal void StoreUpdate()
    {
        GetPage<BankShopPage>().Refresh();
    }

    public void ShowInput(bool flag)
    {
        Bank.AtmManager.I.ShowInput(flag);
    }

    public void ToggleInput()
    {
        Bank.AtmManager.I.ToggleInput();
    }

    public bool CheckCardNumber(string card)
    {
        // Returns whether the card may be used. It is false only when the card equals the
        // customer's own account with spaces ignored, such as "1234 5678" against "12345678".
        if (CurrentCustomer == null) return true;

        var acc = CurrentCustomer.acc.Replace(" ", string.Empty);
        var str = card.Replace(" ", string.Empty);

        if (acc != str)
        {
            return true;
        }

        Show(Session.GetLanguageString("ErrorCardText"));
        return false;
    }

    internal bool CheckBalance(int amount)
    {
        // A null customer or balance makes the lifted comparison false, so the check fails. For
        // example, a balance of 50 and an amount of 80 show the error and request a throttled
        // profile refresh.
        if (CurrentCustomer?.balance >= amount)
        {
            return true;
        }

        Show(Session.GetLanguageString("ErrorBalanceText"));
        CheckProfileUpdate();
        return false;
    }

    public void OnQuit()
    {
        // Undoes AtmLoader.OnClick: the ATM is hidden, the bank closed and the AR panel shown
        // again.
        Bank.AtmManager.I.Hide();

        UIPrimeController.I.CloseBank();
        UIPrimeController.I.ShowARPanel(true);
    }
}
