/*
 * Passes product or cart product sources to its virtual list; the two overloads differ only in
 * item and UI types.
 */
using Api.Types.Bank;

using Bank;

using UnityEngine;
using VirtualList;

public class ProductList : MonoBehaviour
{
    public AbstractVirtualList virtualList;

    internal void SetSource(ProductSource<Product, ProductUI> productSource)
    {
        virtualList.SetSource(productSource);
    }

    internal void SetSource(ProductSource<CartProduct, CartProductUI> productSource)
    {
        virtualList.SetSource(productSource);
    }
}
