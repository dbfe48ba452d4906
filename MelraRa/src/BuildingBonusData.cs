/// <summary>
/// Pairs a BuildingBonus with an integer amount; the empty constructor leaves the defaults.
/// </summary>
public class BuildingBonusData
{
    public BuildingBonus bonus;
    public int amount;

    public BuildingBonusData() { }

    public BuildingBonusData(BuildingBonus bonus, int amount)
    {
        this.bonus = bonus;
        this.amount = amount;
    }
}
