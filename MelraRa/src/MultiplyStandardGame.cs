/*
 * Runs a standard multiplication game on the soroban. ConfirmAnswer checks the typed product,
 * saves correct results through Session, awards beads and walk time, and queues animation
 * callbacks. RestConfirmAnswer then lets the user retry the same example, or counts it off and
 * moves on, finishes, or hands control to OnConfirmAnswer. OnInterrupt tears the game down and
 * tolerates a null host.
 */
using UnityEngine;
using UnityEngine.UI;
using Api.Village;
using System;

public class MultiplyStandardGame : MultiplyGame
{
    public override void OnInterrupt()
    {
        Singleton<Session>.I.PlayingStopped();
        if (host != null) // because when logout was pressed app quit without question about current homework exercise
        {
            host.CancelInvoke(blinkRMethodName);
        }
        repeatText.gameObject.SetActive(false);

        Singleton<GameTypeIndicator>.I.ToggleTrigger(true);
        // StopCoroutine on a null host would throw, so the coroutine is only stopped on a live host.
        if (host != null && showTimeCrt != null)
        {
            host.StopCoroutine(showTimeCrt);
        }

        Singleton<UIPrimeController>.I.GoTimerPanel(false);
        gameSettings.CalculateId = 2;//docs's values
        abacusCtrl.ToggleKnuckles(true);
        answerInput.interactable = false;

        if (host != null)
        {
            host.HideAllSubPanels();
        }
        Singleton<UIPrimeController>.I.GoSorobanMultiply(false);
        Singleton<DisplayController>.I.GoSettings();
        if (host != null)
        {
            host.Finish(GameStat.empty);
        }
    }

    public override void ConfirmAnswer(params object[] args)
    {
        inputAnswerInt = -1;
        bool inputIsCorrect = int.TryParse(answerInput.text, out inputAnswerInt);

        // The expected answer is abacus times factor, and a failed parse leaves the answer wrong.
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

            OnIncorrectAnswer?.Invoke();
        }

        float time = Time.time;
        // StartAction.y holds the example's start time, so this is the seconds spent solving,
        // which is sent with a correct result.
        float exampleSolvingTime = time - activeCallbacks.StartAction.y;
        if (isCorrect)
        {
            activeCallbacks.Add(CallbackAction.DataSave);
            Singleton<Session>.I.RequestWriteMultResult(host,
                exampleSolvingTime,
                currentResponse.factor,
                (int)gameSettings.Capacity,
                gameSettings.ShowTime,
                currentResponse.abacus);
        }

        Singleton<Session>.I.PauseTimer();
        activeCallbacks.Add(CallbackAction.Animation);
        if (isCorrect)
        {
            // Beads are computed only for guests, and otherwise only the win-streak bonus is
            // added. The total is stored only for guests, under a fresh GUID key.
            int beads = 0;
            if (Singleton<Session>.I.IsGuest)
            {
                beads = CalculateEarnedBeads();
            }

            if (Singleton<Session>.I.IsWinStreakBonus)
            {
                beads += CorrectAnswerBonus.WinStreakBonusAmount;
                Singleton<SorobanAnimator>.I.Dance(0, host);
                Singleton<School.CatBehaviorManager>.I.FeedCat();
            }
            else
            {
                Singleton<SorobanAnimator>.I.Happy(host);
            }

            if (Singleton<Session>.I.IsGuest)
            {
                OfflineStore.AddOrIncreaseBeadsForChest(Guid.NewGuid().ToString(), beads);
            }

            // Each correct answer adds a minute to the walk timer.
            WalkTimerController.AddMinuteToTimeRemaining();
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
        // A wrong answer clears the input, returns the camera to the overall view and resends the
        // same example, without touching gameCount.
        if (nextCorrectAnswer != inputAnswerInt)
        {
            answerInput.text = string.Empty;
            answerInput.textComponent.color = Color.black;
            answerInput.interactable = true;
            answerInput.readOnly = false;
            answerInput.Select();
            answerInput.ActivateInputField();

            if (Session.ShowAnimation)
            {
                SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.GameActionOverallView);
            }

            host.SequenceReceived(currentResponse, false);
            return false;
        }

        // Without an OnConfirmAnswer handler the normal count applies. With one, the game
        // finishes, the displays and UI are hidden, and the handler takes over.
        if (OnConfirmAnswer == null)
        {
            host.CancelInvoke(blinkRMethodName);
            repeatText.gameObject.SetActive(false);

            // The wrong case returned above, so the answer matched here and the count always
            // drops. For example, 3 becomes 2 and NextGame runs.
            if (nextCorrectAnswer == inputAnswerInt)
            {
                gameCount--;
            }
            if (gameCount > 0)
            {
                host.NextGame();
                return false;
            }

            host.Finish(GameStat.empty);
        }
        else
        {
            host.Finish(GameStat.empty);

            Singleton<DisplayController>.I.HideAll();
            Singleton<UIPrimeController>.I.UpdateActiveAll(false);
            OnConfirmAnswer();
        }
        return true;
    }

    /// <summary>
    /// Расчёт заработанных бус
    /// </summary>
    public virtual int CalculateEarnedBeads()
    {
        // The topic is built from the chosen theme IDs at the size this game type needs, then
        // mapped to its coefficient.
        Topic topic = Session.GetTopic(gameSettings.ThemeIds.ToArray(), SorobanUtility.TOPIC_SIZE[(int)gameType]);
        float topicCoef = GameTopicCoefficients.GetCoefficient(
            Api.Types.AccessStatus.OldTopicToNew(gameSettings.GameType, topic));
        // Beads are capacity times the actions value times the topic coefficient, rounded, plus
        // the flat bonus. For example, capacity 2, an actions value of 5 and a coefficient of 1.5
        // give 15 plus the bonus.
        return Mathf.RoundToInt((int)gameSettings.Capacity * SorobanUtility.actionsArray[gameSettings.ActionsId] * topicCoef) + CorrectAnswerBonus.BonusAmount;
    }
}
