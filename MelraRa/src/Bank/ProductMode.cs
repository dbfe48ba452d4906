using System;

namespace Bank
{
    /// <summary>
    /// Where a product row is shown; views combine, e.g. a cart row opened in detail.
    /// </summary>
    [Flags]
    public enum ProductMode
    {
        None = 0,
        StoreView = 1,
        CartView = 2,
        DetailView = 4
    }
}
