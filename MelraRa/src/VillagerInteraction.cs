using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A villager the grandfather can talk to. Coming near offers the dialog. The dialog shows one
/// line at a time in the window over the villager and waits for one of the line's answers, which
/// leads to another line or ends the dialog.
/// </summary>
public class VillagerInteraction : MonoBehaviour
{
    [Serializable]
    public class DialogAnswer
    {
        public string textKey;
        /// <summary>
        /// Index of the line this answer leads to; none (-1 or past the end) ends the dialog.
        /// </summary>
        public int nextLine = -1;
    }

    [Serializable]
    public class DialogLine
    {
        public string textKey;
        public DialogAnswer[] answers;
    }

    public static event Action<VillagerInteraction> ShowDialogButton;
    public static event Action<VillagerInteraction> HideDialogButton;
    public static event Action OnDialogStarted;
    public static event Action<string[]> OnAnswerWait;
    public static event Action OnDialogEnded;

    [SerializeField] private Image dialogWindow;
    [SerializeField] private TMP_Text dialogText;
    [SerializeField] private DialogLine[] lines;

    private DialogLine currentLine;

    public Image GetDialogWindow() => dialogWindow;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
            ShowDialogButton?.Invoke(this);
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
            HideDialogButton?.Invoke(this);
    }

    /// <summary>
    /// The villager stops walking and turns to the camera for the dialog.
    /// </summary>
    public void StartDialog(Camera camera)
    {
        SetWalking(false);
        Vector3 lookAt = camera.transform.position;
        lookAt.y = transform.position.y;
        transform.LookAt(lookAt);

        dialogWindow.gameObject.SetActive(true);
        OnDialogStarted?.Invoke();
        ShowLine(0);
    }

    /// <summary>
    /// The answer comes as the text its button shows; a text that the line does not offer is
    /// ignored.
    /// </summary>
    public void ReceiveAnswer(string answer)
    {
        DialogAnswer chosen = currentLine?.answers.FirstOrDefault(a => Session.GetLanguageString(a.textKey) == answer);
        if (chosen != null)
            ShowLine(chosen.nextLine);
    }

    public void EndDialog()
    {
        currentLine = null;
        dialogWindow.gameObject.SetActive(false);
        SetWalking(true);
        OnDialogEnded?.Invoke();
    }

    private void ShowLine(int index)
    {
        if (index < 0 || index >= lines.Length)
        {
            EndDialog();
            return;
        }

        currentLine = lines[index];
        dialogText.text = Session.GetLanguageString(currentLine.textKey);
        OnAnswerWait?.Invoke(currentLine.answers.Select(a => Session.GetLanguageString(a.textKey)).ToArray());
    }

    private void SetWalking(bool walking)
    {
        VillagerMovement movement = GetComponent<VillagerMovement>();
        if (movement != null)
            movement.enabled = walking;
    }
}
