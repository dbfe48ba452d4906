/// <summary>
/// Interior item record with id, name, price and a bought flag; the constructor from InteriorItem
/// fills isBuy from the item's IsBuild property.
/// </summary>
public class InteriorItemData
{
    public int id;
    public string name;
    public int price;
    public bool isBuy;

    public InteriorItemData() { }

    public InteriorItemData(int id, string name, int price, bool isBuy)
    {
        this.id = id;
        this.name = name;
        this.price = price;
        this.isBuy = isBuy;
    }

    public InteriorItemData(InteriorItem item)
    {
        id = item.Id;
        name = item.Name;
        price = item.Price;
        isBuy = item.IsBuild;
    }
}
