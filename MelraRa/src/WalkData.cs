/*
 * Walk status read from snake_case JSON keys through JsonProperty; the constructor sets every
 * field except questsCompleted.
 */
using Newtonsoft.Json;

public class WalkData
{
    [JsonProperty("user_id")]
    public int userId;

    [JsonProperty("quantity_tasks")]
    public int quantityTasks;

    [JsonProperty("quest_completed")]
    public int questsCompleted;

    /// <summary>
    /// The JSON keys must keep this exact spelling to map onto these fields.
    /// </summary>
    [JsonProperty("wolking_time")]
    public int walkingTime;

    /// <summary>
    /// The homework_complited key fills canWalk.
    /// </summary>
    [JsonProperty("homework_complited")]
    public bool canWalk;

    public WalkData() { }

    public WalkData(int userId, int quantityTasks, int walkingTime, bool canWalk)
    {
        this.userId = userId;
        this.quantityTasks = quantityTasks;
        this.walkingTime = walkingTime;
        this.canWalk = canWalk;
    }
}
