/*
 * Keeps local quantity edits to the cart, keyed by cart id, on top of the server cart list held in
 * BankUIManager.ProductInCart. EditCart records an edit and refreshes the cart icon. GetAll lays
 * the edits over the server list, and GetCount, CheckPrice and UpdateCartIcon all read through
 * that merged view. The constructor publishes the newest instance through the static I, which
 * CartPage uses.
 */
using System.Collections.Generic;
using System.Linq;
using Api;
using Api.Types.Bank;
using JetBrains.Annotations;
using UnityEngine;

namespace Bank
{
    internal class CartManager
    {
        public static CartManager I;

        public CartManager()
        {
            I = this;
        }

        public bool edited;
        public Dictionary<int, CartProduct> carts = new Dictionary<int, CartProduct>();

        /// <summary>
        /// Walks the server list and yields the edited entry when one exists for that cart id,
        /// otherwise the server item. Edits whose id is not in the server list are never yielded.
        /// Example: server ids 1 (quantity 2) and 2 (quantity 1), with id 1 edited to 5, gives
        /// quantities 5 and 1, a total of 6.
        /// </summary>
        IEnumerable<CartProduct> GetAll()
        {
            var products = GetCart();
            foreach (var product in products)
            {
                if (carts.ContainsKey(product.id))
                {
                    var cart = carts[product.id];
                    // Entries made by EditCart carry only ids and a quantity, so price and vip are
                    // copied from the server item onto the stored entry each time.
                    cart.price = product.price;
                    cart.vip = product.vip;
                    yield return cart;
                }
                else
                {
                    yield return product;
                }
            }
        }

        int GetAllCount()
        {
            return GetCount(null, null);
        }

        /// <summary>
        /// A cart item filters by cart id and otherwise a product filters by product id. With
        /// neither, the whole server list is returned.
        /// </summary>
        IEnumerable<CartProduct> GetCart(CartProduct cartProduct = null, Product product = null)
        {
            if (cartProduct != null) return Singleton<BankUIManager>.I.ProductInCart.Where(x => x.id == cartProduct.id);
            if (product != null)
                return Singleton<BankUIManager>.I.ProductInCart.Where(x => x.product.id == product.id);
            return Singleton<BankUIManager>.I.ProductInCart;
        }

        public IEnumerable<CartProduct> GetEdited()
        {
            // Returns only edits whose cart id is still in the server list, in server list order.
            return GetCart().Where(item => carts.ContainsKey(item.id)).Select(item => carts[item.id]);
        }

        internal bool CheckPrice()
        {
            // Prices the merged list as GetPrice times quantity. An empty cart totals 0 and always
            // passes.
            var totalPrice = GetAll().Sum(x => x.GetPrice() * x.quantity);
            return BankApi.CurrentCustomer.balance >= totalPrice;
        }

        public void EditCart(int cart_id, int productId, int quantity)
        {
            edited = true;

            // The entry is created only on the first edit; later edits change just its quantity.
            if (!carts.ContainsKey(cart_id))
            {
                carts[cart_id] = new CartProduct
                {
                    id = cart_id,
                    product = new Product
                    {
                        id = productId
                    }
                };
            }

            carts[cart_id].quantity = quantity;
            UpdateCartIcon();
        }

        /// <summary>
        /// Removes only the local edit; an unknown id is ignored, and neither edited nor the cart
        /// icon changes.
        /// </summary>
        public void DeleteFromCart(int cartId)
        {
            if (carts.ContainsKey(cartId))
            {
                carts.Remove(cartId);
            }
        }


        /// <summary>
        /// The cart item takes precedence over the product, and with both null every quantity in
        /// the merged list is summed.
        /// </summary>
        public int GetCount([CanBeNull] CartProduct cartProduct, [CanBeNull] Product product)
        {
            if (cartProduct != null)
            {
                return GetAll().Where(x => x.id == cartProduct.id).Sum(x => x.quantity);
            }

            if (product != null)
            {
                return GetAll().Where(x => x.product.id == product.id).Sum(x => x.quantity);
            }

            return GetAll().Sum(x => x.quantity);
        }

        public void UpdateCartIcon()
        {
            Singleton<BankUIManager>.I.UpdateCartIcon(GetAllCount());
        }
    }
}
