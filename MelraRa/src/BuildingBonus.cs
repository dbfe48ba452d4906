/// <summary>
/// Kind of bonus a building gives; one value per IBuildingBonus in VillagerBonus.cs.
/// </summary>
public enum BuildingBonus
{
    ChatAccess,
    CorrectAnswer,
    Villager
}
