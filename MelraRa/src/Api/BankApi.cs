/*
 * Wraps the bank service's customer, cart and transaction endpoints, building each URL from
 * ApiHelper.bankUrl and forwarding the call to ApiHelper. CheckExistCustomer and Registration
 * route their results through LoginCallback, which stores the returned JWT in ApiHelper.BankJWT
 * and the customer in CurrentCustomer. Those two calls use the Bearer header, while the remaining
 * calls ask for BearerBank. Calls that post or put JSON receive a raw JToken and wrap it in
 * ApiResponse or ArrayResponse before invoking the caller's callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Api.Types.Bank;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;
using RequestTarget = Api.Types.RequestTarget;

namespace Api
{
    public static class BankApi
    {
        public static string ApiUrl => ApiHelper.bankUrl;

        /// <summary>
        /// Set only by LoginCallback on a non-null login result; a null result leaves the previous
        /// customer in place.
        /// </summary>
        public static Customer CurrentCustomer = null;

        /// <summary>
        /// Wraps the caller's callback so that a non-null login result updates the shared token and
        /// customer before the caller sees it; on a null result nothing is stored, but the callback
        /// still runs with null.
        /// </summary>
        static Action<LoginResult> LoginCallback(Action<LoginResult> callback) =>
            (result) =>
            {
                if (result != null)
                {
                    ApiHelper.BankJWT = result.jwt;
                    CurrentCustomer = result.customer;
                }

                callback?.Invoke(result);
            };

        /// <summary>
        /// Uses the general Bearer header rather than BearerBank, because the bank token is only
        /// stored once this call's result reaches LoginCallback.
        /// </summary>
        public static void CheckExistCustomer(Action<LoginResult> callback)
        {
            var url = ApiUrl + "customers/check-exist";
            ApiHelper.Get(url, LoginCallback(callback),
                auth: AutorizationHeader.Bearer);
        }

        public static void Registration(Action<LoginResult> callback)
        {
            var url = ApiUrl + "customers/registration";
            // Posts no body fields; the result goes through LoginCallback the same way as in
            // CheckExistCustomer.
            ApiHelper.Post(url, null, LoginCallback(callback), "", true, RequestTarget.User, AutorizationHeader.Bearer);
        }

        public static void GetProfile(Action<Customer> callback)
        {
            var url = ApiUrl + "customers/get-profile";
            ApiHelper.Get(url, callback,
                auth: AutorizationHeader.BearerBank);
        }

        public static void GetProducts(Action<List<Product>> callback)
        {
            var url = ApiUrl + "products";
            ApiHelper.Get(url, callback, auth: AutorizationHeader.BearerBank);
        }

        public static void AddToCart(Product product, int quantity,
            Action<ApiResponse<List<Cart>>> callback)
        {
            var url = ApiUrl + "cart";

            // Anonymous object serialized as JSON with the keys productId and quantity.
            var post = new
            {
                productId = product.id,
                quantity
            };

            ApiHelper.PostJson<JToken>(url, post,
                (result) =>
                {
                    var responce = new ApiResponse<List<Cart>>(result);
                    callback?.Invoke(responce);
                }, "", true, RequestTarget.User, AutorizationHeader.BearerBank, true
            );
        }

        public static void DeleteFromCart(int cartId,
            Action<List<Cart>> callback)
        {
            // The cart id goes in the path, e.g. id 42 gives "{bankUrl}cart/42".
            var url = string.Format("{0}cart/{1}", ApiUrl, cartId);

            ApiHelper.Delete(url, callback, authHeader: AutorizationHeader.BearerBank);
        }

        public static void GetCart(Action<List<CartProduct>> callback)
        {
            var url = ApiUrl + "cart";
            ApiHelper.Get(url, callback, auth: AutorizationHeader.BearerBank);
        }

        public static void EditCart(int id, int productId,
            int quantity, Action<ArrayResponse<CartEdit>> callback)
        {
            var url = ApiUrl + "cart";

            var put = new
            {
                id,
                productId,
                quantity
            };

            // Uses the same cart URL as AddToCart, but sends a PUT carrying id, productId and
            // quantity, and wraps the result as an ArrayResponse.
            ApiHelper.PutJson<JToken>(url, put,
                (result) =>
                {
                    var responce = new ArrayResponse<CartEdit>(result);
                    callback?.Invoke(responce);
                }, authHeader: AutorizationHeader.BearerBank, returnError: true);
            
        }

        public static void ConfirmCart(List<CartProduct> products, Action<ArrayResponse<CartPay>> callback)
        {
            var url = ApiUrl + "cart/confirm";
            // Sends only the ids of the given cart products as cart_id_array; an empty list sends
            // an empty array, and a null list throws before any request is made.
            var post = new
            {
                cart_id_array = products.Select(x => x.id).ToArray()
            };
            ApiHelper.PostJson<JToken>(url, post,
                (result) =>
                {
                    var responce = new ArrayResponse<CartPay>(result);
                    callback?.Invoke(responce);
                }, AutorizationHeader: AutorizationHeader.BearerBank, forceParseArray: true);
        }

        // transactions
        public static void TransferToCard(int amount, string cardNumber, string note,
            Action<ApiResponse<int>> callback)
        {
            // Posts amount, cardNumber and note as JSON and wraps the raw result as
            // ApiResponse<int>.
            var url = ApiUrl + "transactions/transfer-to-card";

            var post = new
            {
                amount,
                cardNumber,
                note
            };

            ApiHelper.PostJson<JToken>(url, post,
                (result) =>
                {
                    var responce = new ApiResponse<int>(result);
                    callback?.Invoke(responce);
                }, AutorizationHeader: AutorizationHeader.BearerBank, forceParseArray: true);
        }

        /// <summary>
        /// Charge and Cash post the same single-field body with amount to different transaction
        /// endpoints, and both wrap the result as ApiResponse&lt;Status&gt;.
        /// </summary>
        public static void Charge(int amount, Action<ApiResponse<Status>> callback)
        {
            var post = new
            {
                amount
            };
            var url = ApiUrl + "transactions/charge";
            ApiHelper.PostJson<JToken>(url, post,
                (result) =>
                {
                    var responce = new ApiResponse<Status>(result);
                    callback?.Invoke(responce);
                }, AutorizationHeader: AutorizationHeader.BearerBank, forceParseArray: true);
        }

        public static void Cash(int amount, Action<ApiResponse<Status>> callback)
        {
            var body = new
            {
                amount
            };
            var url = ApiUrl + "transactions/cash";
            ApiHelper.PostJson<JToken>(url, body,
                (result) =>
                {
                    var responce = new ApiResponse<Status>(result);
                    callback?.Invoke(responce);
                }, AutorizationHeader:AutorizationHeader.BearerBank, forceParseArray: true);
        }
    }
}
