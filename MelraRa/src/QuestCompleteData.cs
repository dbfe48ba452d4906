/// <summary>
/// Quest completion record holding history id, quest id and a string creation timestamp.
/// </summary>
public class QuestCompleteData
{
    public int history_id;
    public int quest_id;
    public string created_at;
}
