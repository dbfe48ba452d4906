/*
 * Data types for a bank-style API. ApiResponse and ArrayResponse take a parsed JSON token and
 * split it into either a typed result or a BankApiError. BankApiError turns server messages into
 * localized text. The other classes are plain JSON shapes for carts, customers, login and
 * products, and a Product can tell whether its vip price is below its regular price.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Api.Types.Bank
{
    public class ApiResponse<T>
    {
        public T result;
        public BankApiError error;

        /// <summary>
        /// The token must not be null. An object is first read as an error: a missing statusCode or
        /// a 200 means a normal body, so the same object is read again as T. An integer token maps
        /// straight to T, and any other token type leaves both result and error null.
        /// </summary>
        public ApiResponse(JToken obj)
        {
            if (obj.Type == JTokenType.Object)
            {
                BankApiError err = obj.ToObject<BankApiError>();
                if (err.statusCode == null || err.statusCode == 200)
                {
                    this.result = obj.ToObject<T>();
                }
                else
                {
                    this.error = err;
                }
            }
            else if (obj.Type == JTokenType.Integer)
            {
                this.result = obj.ToObject<T>();
            }
        }
    }

    public class ArrayResponse<T>
    {
        public List<T> result;
        public BankApiError error;
        /// <summary>
        /// An array becomes the result list and an object is taken as an error; strings, null
        /// tokens and other types leave both fields null.
        /// </summary>
        public ArrayResponse(JToken obj)
        {
            if (obj.Type == JTokenType.Array)
            {
                this.result = obj.ToObject<List<T>>();
            }
            else if (obj.Type == JTokenType.Object)
            {
                this.error = obj.ToObject<BankApiError>();
            }
        }
    }
    
    
    public class BankApiError
    {
        public int? statusCode;
        public string message;
        public string error;

        /// <summary>
        /// Messages are matched by substring in the order shown, so the first matching phrase wins.
        /// A null error, a null message or no match falls back to the "error_request" key, and
        /// whichever key is chosen is resolved through Session.GetLanguageString.
        /// </summary>
        public static string GetLocalizedErrorText(BankApiError error)
        {
            string errorCode = "error_request";
            if (error != null && error.message != null)
            {
                if (error.message.Contains("balance is not correct"))
                {
                    errorCode = "ErrorBalanceText";
                }
                else if (error.message.Contains("ERROR: quantity to much"))
                {
                    errorCode = "NotAvailableText";
                }
                else if (error.message.Contains("Card number does not exist"))
                {
                    errorCode = "CardNumberNotExist";
                }
            }
            
            return Session.GetLanguageString(errorCode);
        }
    }
    
    public class Cart
    {
        public string cart;
    }

    public class CartPay
    {
        public string cart_pay;
    }

    public class CartEdit
    {
        public string cart;
    }
    
    public class Customer
    {
        public int id;
        public int? course_id;
        public string created;
        public int role_id;
        public string first_name;
        public string last_name;
        public string phone;
        public string email_login;
        public string acc;
        public float? balance;
        public bool? isvip;
    }
    
    public class LoginResult
    {
        public Customer customer;
        public string jwt;
    }

    public class Product
    {
        public int id;
        public string created;
        public object updated;
        public object city_id;
        public object school_id;
        public object teacher;
        public string title;
        public string detail;
        string img;

        /// <summary>
        /// The backing field is private, so this property is what carries the JSON "img" value.
        /// </summary>
        [JsonProperty("img")]
        public string Img {
            get => img; 
            set => img = value;
        }
        public string status;
        public object product_id;
        public string price;
        public int? amount;
        public bool hide;
        public int promo;
        public int franch_id;
        public float vip;

        /// <summary>
        /// price is parsed with float.Parse on each call, using the current culture; vip 90 with
        /// price "100" gives true. With checkCustomer, BankApi.CurrentCustomer.isvip must also be
        /// true, and a null isvip counts as false.
        /// </summary>
        public bool IsVipPrice(bool checkCustomer = false)
        {
            if (checkCustomer)
            {
                return BankApi.CurrentCustomer.isvip == true && this.vip < float.Parse(this.price);
            }

            return this.vip < float.Parse(this.price);
        }
    }

    public class Status
    {
        public bool status;
    }
}
