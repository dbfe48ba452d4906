/// <summary>
/// Message text with a uuid, used both as the SendMessage body and as the InitChat response.
/// </summary>
public class ChatMessageData
{
    public string message;
    public string uuid;

    public ChatMessageData() { }

    public ChatMessageData(string message, string uuid)
    {
        this.message = message;
        this.uuid = uuid;
    }
}
