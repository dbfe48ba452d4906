/*
 * Runs a multiplication drill as teacher-set homework on top of MultiplyGame, using the host,
 * answer field and settings it provides. ConfirmAnswer grades the typed number against abacus ×
 * factor, colours the field, saves correct answers through Session and starts the reaction
 * animation. RestConfirmAnswer then replays the same sequence after a wrong answer or counts the
 * game down, and once the count runs out it finishes the game and hands control back to
 * HomeworkController. OnInterrupt handles leaving mid-game, which mandatory homework does not
 * allow.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Multiplication drill run as teacher-set homework.
/// </summary>
public class MultiplyManualHomeworkGame : MultiplyGame
{
    public override void OnInterrupt()
    {
        Singleton<Session>.I.PlayingStopped();
        host.CancelInvoke(blinkRMethodName);
        repeatText.gameObject.SetActive(false);
        var hwController = Singleton<HomeworkController>.I;
        // Mandatory homework cannot be left, so interrupting only returns to the homework screen.
        if (hwController.IsCurrentHomeworkMandatory)
        {
            Singleton<GameSelection>.I.GoHomework(true);
        }
        else
        {
            host.OnReset();
            Singleton<PopupController>.I.Show(Session.GetLanguageString(Localize.key_leave_homework, Localize.value_leave_homework),
                4, PopupType.Default);
            hwController.QuitHomework();
            Singleton<GameTypeIndicator>.I.ToggleTrigger(true);
            if (showTimeCrt != null)
            {
                host.StopCoroutine(showTimeCrt);
            }

            Singleton<UIPrimeController>.I.GoTimerPanel(false);
            // The calculate mode is reset to 2 before the settings screen is shown, as in the
            // other multiply games.
            gameSettings.CalculateId = 2;//docs's values
            abacusCtrl.ToggleKnuckles(true);
            answerInput.interactable = false;

            host.HideAllSubPanels();
            Singleton<UIPrimeController>.I.GoSorobanMultiply(false);
            Singleton<DisplayController>.I.GoSettings();
            // Finish runs last, after the sub-panels are hidden and the settings screen is shown.
            host.Finish(GameStat.empty);
        }
    }

    public override void ConfirmAnswer(params object[] args)
    {
        // Reads as "= -1"; TryParse replaces the value before it is compared.
        inputAnswerInt =- 1;
        bool inputIsCorrect = int.TryParse(answerInput.text, out inputAnswerInt);
        // The expected answer is the product, e.g. abacus 12 and factor 3 give 36.
        nextCorrectAnswer = currentResponse.abacus * currentResponse.factor;
        bool isCorrect = inputIsCorrect && inputAnswerInt == nextCorrectAnswer;
        if (isCorrect)
        {
            answerInput.textComponent.color = Color.green;
        }
        else
        {
            answerInput.textComponent.color = Color.red;
            Singleton<Session>.I.ResetWinStreak();
        }

        float time = Time.time;
        // Seconds since the start time stored in StartAction.y; this is the solving time sent with
        // a correct result.
        float exampleSolvingTime = time - activeCallbacks.StartAction.y;

        // Only correct answers are written, with 0 in place of the abacus value.
        if (isCorrect)
        {
            activeCallbacks.Add(CallbackAction.DataSave);
            Singleton<Session>.I.RequestWriteMultResult(host,
                exampleSolvingTime,
                currentResponse.factor,
                (int)gameSettings.Capacity,
                gameSettings.ShowTime,
                0);
        }
        Singleton<Session>.I.PauseTimer();
        // The animation callback is added for both outcomes, so the happy, dance or angry reaction
        // always plays.
        activeCallbacks.Add(CallbackAction.Animation);
        if (isCorrect)
        {
            if (Singleton<Session>.I.IsWinStreakBonus)
            {
                Singleton<SorobanAnimator>.I.Dance(0, host);
            }
            else
            {
                Singleton<SorobanAnimator>.I.Happy(host);
            }
        }
        else
        {
            Singleton<SorobanAnimator>.I.Angry(host);
        }

        if (Session.ShowAnimation)
        {
            SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.PreGame);
        }
    }

    public override bool RestConfirmAnswer(ref int gameCount)
    {
        // A wrong answer replays the same sequence and keeps the game count unchanged.
        if (nextCorrectAnswer != inputAnswerInt)
        {
            answerInput.text = string.Empty;
            answerInput.textComponent.color = Color.black;
            answerInput.interactable = true;
            answerInput.readOnly = false;
            answerInput.Select();
            answerInput.ActivateInputField();
            // The camera moves back to the game view so the replayed sequence can be watched.
            SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.GameActionOverallView);
            host.SequenceReceived(currentResponse, false);
            return false;
        }

        host.CancelInvoke(blinkRMethodName);
        repeatText.gameObject.SetActive(false);

        if (nextCorrectAnswer == inputAnswerInt)
        {
            gameCount--;
        }
        // The count drops only on a correct answer, e.g. with 3 left one correct answer leaves 2
        // and NextGame starts the next one; at 0 the game finishes.
        if (gameCount > 0)
        {
            host.NextGame();
            return false;
        }

        // Finish closes this game before ContinueManualHomework moves on; returning true marks the
        // game as over, while false keeps it going.
        host.Finish(GameStat.empty);
        // The returned homework response is not used here.
        Singleton<HomeworkController>.I.ContinueManualHomework();
        return true;
    }
}
