/*
 * Runs the quest screen's back button and stop confirmation. Opening the confirmation pauses the
 * game through Time.timeScale, and closing it or exiting resumes the game. While the panel is
 * enabled it listens for numpad submissions and briefly disables the back button after each one.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestPanel : MonoBehaviour
{
    [SerializeField] private TMP_Text backText;
    [SerializeField] private GameObject confirmationPanel;
    [SerializeField] private TMP_Text confirmationPanelText;
    [SerializeField] private TMP_Text confirmationPanelYesText;
    [SerializeField] private TMP_Text confirmationPanelNoText;

    private void OnEnable()
    {
        backText.text = Session.GetLanguageString(backText.name);
        // A coroutine stops when its object is disabled, which can leave the button disabled;
        // enabling the panel always restores it.
        backText.GetComponentInParent<Button>().interactable = true;
        UINumpadInput.NumpadInputSubmit += DisableExitButton;
    }

    private void OnDisable()
    {
        // Pairs with the subscription in OnEnable, so the static event doesn't keep calling a
        // disabled panel.
        UINumpadInput.NumpadInputSubmit -= DisableExitButton;
    }

    public void OpenConfirmationPanel()
    {
        if (Session.EnableVoices)
        {
            AudioController.I.PlayNotification("StopQuest");
        }
        confirmationPanel.SetActive(true);
        confirmationPanelText.text = Session.GetLanguageString("StopQuestText");
        confirmationPanelYesText.text = Session.GetLanguageString("YesButtonText");
        confirmationPanelNoText.text = Session.GetLanguageString("NoButtonText");
        // A time scale of 0 freezes scaled time until CloseConfirmationPanel or OnExit sets it
        // back to 1.
        Time.timeScale = 0;
    }

    public void CloseConfirmationPanel()
    {
        Time.timeScale = 1;
        confirmationPanel.SetActive(false);
    }

    public void OnExit()
    {
        if (Session.EnableVoices)
        {
            AudioController.I.Stop();
        }

        Time.timeScale = 1;
        CloseConfirmationPanel();
        SimpleGameManager.I.ExitQuest();
    }

    private void DisableExitButton()
    {
        StartCoroutine(DisableExitButtonForSecond());
    }

    private IEnumerator DisableExitButtonForSecond()
    {
        backText.GetComponentInParent<Button>().interactable = false;
        // The realtime wait lets the button return after one second even while the confirmation
        // has paused scaled time.
        yield return new WaitForSecondsRealtime(1);
        backText.GetComponentInParent<Button>().interactable = true;
    }
}
