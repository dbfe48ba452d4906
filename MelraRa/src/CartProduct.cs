/*
 * Cart line whose price switches to vip for VIP customers when vip is positive.
 */
using Api;
using Api.Types.Bank;

public class CartProduct
{
    public Product product;
    public int id;
    public int quantity;
    public int price;
    public int vip;

    public float GetPrice()
    {
        return vip > 0 && BankApi.CurrentCustomer.isvip == true ? vip : price;
    }
}
