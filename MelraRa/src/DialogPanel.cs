/*
 * Shows a villager's dialog. SetVillager subscribes to static VillagerInteraction events. On
 * dialog start the camera focuses on the dialog window and today's quest count is shown. Answer
 * requests fill the buttons, and the end event unsubscribes and releases the camera.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DialogPanel : MonoBehaviour
{
    [SerializeField] private TMP_Text questsCompletedText;
    [SerializeField] private Button[] answerButtons;
    [SerializeField] private DialogCameraManager dialogCameraManager;

    private VillagerInteraction villager;

    public void SetVillager(VillagerInteraction villagerInteraction)
    {
        villager = villagerInteraction;

        // The events are static, so calling this again without CleanVillager in between adds each
        // handler a second time.
        VillagerInteraction.OnDialogStarted += OnDialogStarted;
        VillagerInteraction.OnAnswerWait += DisplayAnswers;
        VillagerInteraction.OnDialogEnded += OnDialogEnded;


    }

    public void CleanVillager()
    {
        VillagerInteraction.OnDialogStarted -= OnDialogStarted;
        VillagerInteraction.OnAnswerWait -= DisplayAnswers;
        VillagerInteraction.OnDialogEnded -= OnDialogEnded;
    }

    private void OnDialogStarted()
    {
        Image dialogWindow = villager.GetDialogWindow();
        dialogCameraManager.FocusOn(dialogWindow.gameObject.transform);
        // Produces text such as "<label> 2/5" from today's completed quests and the task total.
        questsCompletedText.text = string.Format("{0} {1}/{2}", Session.GetLanguageString("QuestsCompletedTodayText"), WalkTimerController.questsCompletedToday.ToString(), WalkTimerController.quantityTasks);
    }

    public void ExitDialog()
    {
        villager.EndDialog();
    }


    private void OnDialogEnded()
    {
        CleanVillager();
        dialogCameraManager.FocusOff();
    }

    private void DisplayAnswers(string[] answers)
    {
        // Extra buttons are hidden and extra answers are dropped. For example, with 3 buttons and
        // 2 answers, the third button is hidden.
        for (int i = 0; i < answerButtons.Length; i++)
        {
            if (i < answers.Length)
            {
                answerButtons[i].gameObject.SetActive(true);
                answerButtons[i].GetComponentInChildren<TMP_Text>().text = answers[i];
            }
            else
            {
                answerButtons[i].gameObject.SetActive(false);
            }
        }
    }

    public void OnAnswerButtonClick(TMP_Text buttonText)
    {
        // The button's label is sent as the answer, so it must still equal the string set in
        // DisplayAnswers.
        villager.ReceiveAnswer(buttonText.text);
    }
}
