/// <summary>
/// Chest id with a bead count, which can also be copied from a Chest.
/// </summary>
public class ChestData
{
    public string id;
    public int beads;

    public ChestData() { }

    public ChestData(string id, int beads)
    {
        this.id = id;
        this.beads = beads;
    }

    public ChestData(Chest chest)
        : this(chest.id, chest.beads)
    {
        
    }
}
