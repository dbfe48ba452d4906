/*
 * Shop page that requests products with the loader shown, sorts them and feeds them to the virtual
 * product list.
 */
using System.Collections.Generic;
using System.Linq;
using Api.Types.Bank;

public class BankShopPage : Bank.UIRefreshPage
{
    public ProductList productList;

    public override void UpdateData()
    {
        BankUIManager.SetLoader(true);

        Api.BankApi.GetProducts(x => ProductsLoaded(x));
    }

    public override void Refresh()
    {
        UpdateData();
    }

    protected void ProductsLoaded(List<Product> list)
    {
        BankUIManager.I.ProductInStore = list;

        if (list != null)
        {
            // ProductInStore keeps the unsorted list. For display, products with a nonzero amount
            // come first, then they are ordered by promo; a null list becomes an empty one.
            list = list.OrderBy(x => x.amount == 0).ThenBy(x => x.promo).ToList();
        }
        else
        {
            list = new List<Product>();
        }

        loaded = true;

        BankUIManager.SetLoader(false);
        productList.SetSource(new Bank.ProductSource<Product, Bank.ProductUI>(list));
    }
}
