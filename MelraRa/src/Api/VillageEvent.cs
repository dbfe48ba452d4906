namespace Api
{
    /// <summary>
    /// Kind of a village event kept in Saves.OfflineData; no member is named anywhere yet.
    /// </summary>
    public enum VillageEvent
    {
    }
}
