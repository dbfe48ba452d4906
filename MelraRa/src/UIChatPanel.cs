/*
 * Chat panel that creates a chat session on first use and saves its id. It posts user messages,
 * shows the bot reply and scrolls to the bottom. Input stays disabled with a loader shown until
 * each reply arrives. Enter sends the current text.
 */
using System.Collections;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIChatPanel : Singleton<UIChatPanel>
{
    private const string UserLabel = "ChatUserLabel";
    private const string BotLabel = "ChatBotLabel";

    [SerializeField] private ChatMessage chatMessagePrefab;
    [SerializeField] private Transform chatContent;
    [SerializeField] private TMP_InputField chatInput;
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private GameObject loader;

    private string chatId;

    private void OnEnable()
    {
        var saveFile = Saves.SaveManager.currentSave;

        chatId = saveFile.chatId;

        // Without a saved id, a new chat is started. Its greeting is shown, and the id is saved so
        // later openings reuse the same conversation.
        if (string.IsNullOrEmpty(chatId))
        {
            ChatAPI.InitChat((response) =>
            {
                var msg = $"{Session.GetLanguageString(BotLabel)}: {response.message}";
                chatId = response.uuid;
                saveFile.chatId = chatId;
                saveFile.Save();

                AddMessage(msg);
            });
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Return))
        {
            SendChatMessage();
        }
    }

    public void SendChatMessage()
    {
        if (string.IsNullOrWhiteSpace(chatInput.text))
        {
            return;
        }

        var message = chatInput.text;
        var userMessage = $"{Session.GetLanguageString(UserLabel)}: {message}";

        AddMessage(userMessage);

        chatInput.text = string.Empty;
        // Disabling input blocks a second send until this reply arrives.
        chatInput.enabled = false;
        loader.SetActive(true);

        ChatAPI.SendMessage(message, chatId, (response) =>
        {
            var botMessage = $"{Session.GetLanguageString(BotLabel)}: {response.response}";
            AddMessage(botMessage);

            loader.SetActive(false);
            chatInput.enabled = true;
        });
    }

    public void AddMessage(string msg)
    {
        var chatMessage = Instantiate(chatMessagePrefab, chatContent);
        // The new message is the last child. Index childCount − 2 puts it just before the previous
        // last child, which stays at the end; for example, with 5 children it goes to index 3.
        chatMessage.gameObject.transform.SetSiblingIndex(chatContent.childCount - 2);
        chatMessage.SetText(msg);
        StartCoroutine(ScrollToBottom());
    }

    private IEnumerator ScrollToBottom()
    {
        // Waiting for end of frame lets the layout include the new message before the scroll moves
        // to the bottom (0).
        yield return new WaitForEndOfFrame();
        scrollRect.verticalNormalizedPosition = 0f;
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}
