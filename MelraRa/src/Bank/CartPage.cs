/*
 * Cart screen: it loads the server cart, shows it in a virtual list and runs the purchase.
 * UpdateData fetches the cart, and ProductsLoaded stores it in BankUIManager.ProductInCart, where
 * CartManager reads it. OnConfirm checks the balance against the edited totals and asks for
 * confirmation. A coroutine then sends each local edit to the server one after another and
 * confirms the cart only if all of them succeeded. Both outcomes end in UpdateCart, which
 * refreshes the profile and cart and returns to the menu page.
 */
using System.Collections;
using System.Collections.Generic;
using Api;
using Api.Types.Bank;
using UnityEngine;
using VirtualList;
using WebSocketSharp;

namespace Bank
{
    internal class CartPage : UIRefreshPage
    {
        public GameObject buyButton;
        public GameObject emptyCartText;
        public CartProductList productList;

        public override void Refresh()
        {
            UpdateData();
        }

        public override void UpdateData()
        {
            BankUIManager.SetLoader(true);
            BankApi.GetCart(x => { ProductsLoaded(x); });
        }


        public void OnConfirm()
        {
            // Uses CartManager's edited quantities, so an unaffordable cart is rejected before any
            // request is sent.
            if (!CartManager.I.CheckPrice())
            {
                Singleton<BankUIManager>.I.Show(Session.GetLanguageString("ErrorBalanceText"));
                return;
            }

            BankUIManager.Confirm(Session.GetLanguageString("BuyConfirmText"), ConfirmPurchase);
        }

        private void EditCart(int cartId, int productId, int quantity, System.Action<bool> callback)
        {
            BankApi.EditCart(cartId, productId, quantity, result =>
            {
                // Only a non-null error counts as failure; a null result invokes the callback with
                // true. On failure the store view is also refreshed.
                if (result?.error != null)
                {
                    Singleton<BankUIManager>.I.ShowError(result.error);
                    Singleton<BankUIManager>.I.StoreUpdate();
                    callback?.Invoke(false);
                    return;
                }

                callback?.Invoke(true);
            });
        }

        private void ConfirmPurchase()
        {
            BankUIManager.SetLoader(true);
            StartCoroutine(EditAndConfirm());
        }

        IEnumerator EditAndConfirm()
        {
            // Evaluated lazily, so the edits are read while the coroutine runs, not when it
            // starts.
            var edited = CartManager.I.GetEdited();

            var error = false;
            foreach (var cart in edited)
            {
                // Declared inside the loop so each callback sets the flags of its own edit.
                var isDone = false;
                var isError = false;
                
                EditCart(cart.id, cart.product.id, cart.quantity, (success) =>
                {
                    isError = !success;
                    isDone = true;
                });

                // Polled each frame until the EditCart callback sets isDone.
                yield return new WaitUntil(() => isDone);
                
                if (isError)
                {
                    error = true;
                    // Stops sending the remaining edits; edits already sent are not undone here.
                    break;
                }
            }

            if(!error)
            {
                Confirm();
            }
            else
            {
                // Skips the purchase and reloads profile and cart views instead.
                UpdateCart();
            }
        }

        private void Confirm()
        {
            // Sends the list last loaded into ProductInCart, not CartManager's edited entries.
            BankApi.ConfirmCart(Singleton<BankUIManager>.I.ProductInCart, (result) =>
            {
                if (result == null || result.error != null)
                {
                    // Shows the server's message when there is one; a null result or an empty
                    // message shows the generic request error.
                    if (result != null && !result.error.message.IsNullOrEmpty())
                    {
                        Singleton<BankUIManager>.I.ShowError(result.error);
                    }
                    else
                    {
                        Singleton<BankUIManager>.I.Show(Session.GetLanguageString("error_request"));
                    }
                }
                else
                {
                    Singleton<BankUIManager>.I.Show(
                        $"{Session.GetLanguageString("ConfirmSuccessText")}\n{Session.GetLanguageString("TeacherProductText")}");
                }

                // Runs after both success and failure.
                UpdateCart();
            });
        }

        private static void UpdateCart()
        {
            Singleton<BankUIManager>.I.ProfileUpdate();
            Singleton<BankUIManager>.I.ShowPage<BankMenuPage>();
            Singleton<BankUIManager>.I.CartUpdate();
        }
        
        protected void ProductsLoaded(List<CartProduct> list)
        {
            // Hidden before the null check, so a failed load still clears the loader and leaves
            // the previous list in place.
            BankUIManager.SetLoader(false);
            if (list == null)
            {
                return;
            }

            Singleton<BankUIManager>.I.ProductInCart = list;
            CartManager.I.UpdateCartIcon();
            UpdateList(list);
            emptyCartText.SetActive(list.Count == 0);
            // The buy button is shown exactly when the cart is not empty, read back from the
            // text's just-set state.
            buyButton.SetActive(!emptyCartText.activeSelf);
        }
        
        private void UpdateList(List<CartProduct> list)
        {
            loaded = true;
            productList.SetSource(new ProductSource<CartProduct, CartProductUI>(list));
        }
    }
}
