/*
 * Passes cart product sources to its virtual list for display.
 */
using Api.Types.Bank;

using Bank;

using UnityEngine;
using VirtualList;

public class CartProductList : MonoBehaviour
{
    public AbstractVirtualList virtualList;

    internal void SetSource(ProductSource<CartProduct, CartProductUI> productSource)
    {
        virtualList.SetSource(productSource);
    }
}
