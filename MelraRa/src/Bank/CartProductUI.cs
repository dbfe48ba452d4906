/*
 * Virtual-list row for a cart item that hands display and deletion to its ProductUI, shown with
 * ProductMode.None.
 */
using Api.Types.Bank;
using UnityEngine;
using VirtualList;

namespace Bank
{
    public class CartProductUI : MonoBehaviour, IViewFor<CartProduct>
    {
        public ProductUI productUi;

        public void Set(CartProduct value)
        {
            productUi.Set(value, ProductMode.None);
        }

        public void DeleteFromCart()
        {
            productUi.DeleteFromCart();
        }
    }
}
