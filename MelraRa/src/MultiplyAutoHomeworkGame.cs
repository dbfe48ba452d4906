/*
 * Runs multiplication examples for an automatic homework, with a retry panel for replays.
 * ConfirmAnswer checks the typed product, registers the result with HomeworkController and queues
 * animation callbacks. RestConfirmAnswer then resets the input, counts the example off and either
 * moves on or ends the run; the session's auto-homework timer decides whether the homework
 * finishes or restarts. OnInterrupt tears the game down and quits any set homework.
 */
using UnityEngine;
using UnityEngine.UI;

public class MultiplyAutoHomeworkGame : MultiplyGame
{
    private RectTransform anotherTryPanel;

    public override void Init(params object[] args)
    {
        base.Init(args);

        // The tenth Init argument must be the retry panel's RectTransform, or the cast throws.
        anotherTryPanel = (RectTransform)args[9];
    }

    public override void OnInterrupt()
    {
        Singleton<Session>.I.PlayingStopped();
        anotherTryPanel.gameObject.SetActive(false);
        host.CancelInvoke(blinkRMethodName);
        repeatText.gameObject.SetActive(false);
        // Only when homework is set is the host reset, the user told the homework was left, and
        // the homework quit.
        if (Singleton<Session>.I.IsHomeworkSet)
        {
            host.OnReset();
            Singleton<PopupController>.I.Show(Session.GetLanguageString(Localize.key_leave_homework, Localize.value_leave_homework),
                4, PopupType.Default);
            Singleton<HomeworkController>.I.QuitHomework();
        }
        Singleton<GameTypeIndicator>.I.ToggleTrigger(true);
        if (showTimeCrt != null)
        {
            host.StopCoroutine(showTimeCrt);
        }

        Singleton<UIPrimeController>.I.GoTimerPanel(false);
        gameSettings.CalculateId = 2;//docs's values
        abacusCtrl.ToggleKnuckles(true);
        answerInput.interactable = false;

        host.HideAllSubPanels();
        Singleton<UIPrimeController>.I.GoSorobanMultiply(false);
        Singleton<DisplayController>.I.GoSettings();

        host.Finish(GameStat.empty);
    }

    public override void ConfirmAnswer(params object[] args)
    {
        inputAnswerInt =- 1;
        bool inputIsCorrect = int.TryParse(answerInput.text, out inputAnswerInt);
        // The expected answer is the product: abacus 12 and factor 3 give 36. Text that isn't an
        // integer fails TryParse and counts as wrong.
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
        float exampleSolvingTime = time - activeCallbacks.StartAction.y;

        // host must be a Replay, or this cast throws. In a replay a wrong answer isn't registered;
        // instead the retry panel opens and a SubmitWait callback holds the flow.
        bool isReplay = ((Replay)host).IsReplay;
        if (isCorrect || !isReplay)
        {
            answerInput.text = nextCorrectAnswer.ToString();

            activeCallbacks.Add(CallbackAction.DataSave);
            // The caller must pass a boxed int as args[0].
            Singleton<HomeworkController>.I.RegisterResult(global::GameType.Multiply, host, nextCorrectAnswer, inputAnswerInt, (int)args[0], currentResponse.factor);
        }

        Singleton<Session>.I.PauseTimer();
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
        // A sushi-eating event adds a second Animation callback to wait for.
        if (Singleton<TableManager>.I.CheckSushiEatingEvent(host))
        {
            activeCallbacks.Add(CallbackAction.Animation);
        }

        if (nextCorrectAnswer != inputAnswerInt && isReplay)
        {
            activeCallbacks.Add(CallbackAction.SubmitWait);
            anotherTryPanel.gameObject.SetActive(true);
        }
    }

    public override bool RestConfirmAnswer(ref int gameCount)
    {
        if (nextCorrectAnswer != inputAnswerInt)
        {
            answerInput.text = string.Empty;
            answerInput.textComponent.color = Color.black;
            answerInput.interactable = true;
            answerInput.readOnly = false;
            answerInput.Select();
            answerInput.ActivateInputField();
        }

        host.CancelInvoke(blinkRMethodName);
        repeatText.gameObject.SetActive(false);

        // The count drops whether or not the answer was right, so a wrong answer still uses up an
        // example. For example, a gameCount of 1 becomes 0 and the run finishes.
        gameCount--;
        if (gameCount > 0)
        {
            host.NextGame();
            return false;
        }

        host.Finish(GameStat.empty);
        var hwController = Singleton<HomeworkController>.I;
        // A timer at or below zero ends the auto homework. Otherwise the controller is initialised
        // again for another round.
        if ((int)Singleton<Session>.I.AutoHWTimer <= 0)
        {
            hwController.FinishAutoHomework();
        }
        else
        {
            hwController.Init(false);
        }
        return true;
    }
}
