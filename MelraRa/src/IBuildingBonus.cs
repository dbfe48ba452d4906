/// <summary>
/// One building bonus, applied to the building passed to ApplyBonus.
/// </summary>
public interface IBuildingBonus
{
    void ApplyBonus(Building building);
}
