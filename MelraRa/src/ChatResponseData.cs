/// <summary>
/// Holds the reply text returned when a chat message is posted.
/// </summary>
public class ChatResponseData
{
    public string response;

    public ChatResponseData() { }

    public ChatResponseData(string responseText)
    {
        response = responseText;
    }
}
