/*
 * Wrappers over ApiHelper for the chat endpoints, both using type=4 and bearer authorization.
 * InitChat fetches the initial message and SendMessage posts a ChatMessageData; each passes the
 * response to an optional callback.
 */
using Api;
using Api.Types;

public static class ChatAPI
{
    public static string ApiUrl => ApiHelper.chatUrl;

    public static void InitChat(System.Action<ChatMessageData> callback)
    {
        ApiHelper.Get<ChatMessageData>(ApiUrl + "/initial-message?type=4", response => callback?.Invoke(response), converter: Converter.Default, target: RequestTarget.User, auth: AutorizationHeader.Bearer);
    }

    public static void SendMessage(string message, string uuid, System.Action<ChatResponseData> callback)
    {
        ApiHelper.PostJson<ChatResponseData>(ApiUrl + "/message?type=4", new ChatMessageData(message, uuid), response => callback?.Invoke(response), target: RequestTarget.User, AutorizationHeader: AutorizationHeader.Bearer);
    }
}
