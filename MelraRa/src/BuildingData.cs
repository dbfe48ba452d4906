/// <summary>
/// Serializable building record whose field names match the snake_case required_ids; one
/// constructor copies these values from a Building.
/// </summary>
[System.Serializable]
public class BuildingData
{
    public int id;
    public string name;
    public int price;
    public bool isBuild;
    public bool isAvailable;
    public int[] required_ids;
    
    public BuildingData() { }

    public BuildingData(int id, string name, int price, bool isBuild, bool isAvailable, int[] required_ids)
    {
        this.id = id;
        this.name = name;
        this.price = price;
        this.isBuild = isBuild;
        this.isAvailable = isAvailable;
        this.required_ids = required_ids;
    } 

    /// <summary>
    /// name is filled from building.Type, and the RequiredIds array is shared by reference, not
    /// copied.
    /// </summary>
    public BuildingData(Building building)
        : this(building.Id, building.Type, building.Price, building.IsBuild, building.IsAvailable, building.RequiredIds)
    {
        
    }
}
