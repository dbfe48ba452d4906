/// <summary>
/// Serializable data for one NPC line and the player's possible answers.
/// </summary>
[System.Serializable]
public class QuestDialog
{ 
    public string npcLine;
    public string[] playerResponses;
}
