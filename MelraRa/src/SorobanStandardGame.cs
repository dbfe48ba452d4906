/*
 * Handles answers in the standard soroban game on top of PlusMinusGame. It colours and shows the
 * typed answer, raises OnIncorrectAnswer on a miss and always records the result through the
 * soroban panel. On a correct answer it gives guests offline beads, feeds the cat on a win streak
 * and adds a walk-timer minute. Any running tutorial continues or retries after the reaction ends.
 * RestConfirmAnswer then goes back to settings, or hands control to OnConfirmAnswer when that is
 * set.
 */
using System;

using AR.Utils;


using UnityEngine;

public class SorobanStandardGame : PlusMinusGame
{
	public override void OnInterrupt()
	{
		base.OnInterrupt();
		UIPrimeController.I.GoTimerPanel(false);
		DisplayController.I.GoSettings();
		UIPrimeController.I.GoSoroban(false);
	}

	public override void ConfirmAnswer(params object[] args)
	{
		base.ConfirmAnswer(args);
		inputAnswerInt = -1;
		bool flag = int.TryParse(answerInput.text, out inputAnswerInt);
		bool isCorrectAnswer = flag && localNextCorrectAnswer == inputAnswerInt;
		boardCtrl.SetNumberString(inputAnswerInt.ToString());
		if (isCorrectAnswer)
		{
			boardCtrl.SetColor(Color.green);
		}
		else
		{
			// During a repeat, a miss turns red. Otherwise it turns the after-error blue and the
			// correct number is shown.
			boardCtrl.SetColor((repeat) ? Color.red : QuavivexAppSettings.correctColorAfterError);
			OnIncorrectAnswer?.Invoke();
		}
		if (!repeat)
		{
			boardCtrl.SetNumberString(localNextCorrectAnswer.ToString());
		}
		if (isCorrectAnswer)
		{
			float timeBonus = SorobanUtility.GetBonusTime(delay, sequence.Length);
			Session.I.UpdateTimerOnCorrectAnswer(timeBonus);
		}

		activeCallbacks.Add(CallbackAction.DataSave);
		UIPrimeController.I.sorobanPanel.RegisterResult(localNextCorrectAnswer, inputAnswerInt, (ICallback)host, host);

		activeCallbacks.Add(CallbackAction.Animation);

		if (isCorrectAnswer)
		{
			// Beads are counted only for guests. A win streak adds its bonus on top.
			int numBeads = 0;
			if (Session.I.IsGuest)
			{
				numBeads = CalculateEarnedBeads();
			}

			if (!Session.I.IsWinStreakBonus)
			{
				SorobanAnimator.I.Happy((ICallback)host, () => {
					if (UIPrimeController.I.tutorialPanel.tutorialShown)
						UIPrimeController.I.tutorialPanel.Continue();
				});
			}
			else
			{
				numBeads += CorrectAnswerBonus.WinStreakBonusAmount;
				SorobanAnimator.I.Dance(0, (ICallback)host, () => {
					if (UIPrimeController.I.tutorialPanel.tutorialShown)
						UIPrimeController.I.tutorialPanel.Continue();
				});
				School.CatBehaviorManager.I.FeedCat();
			}

			// offline beads addition
			if (Session.I.IsGuest)
			{
				// A new GUID keys each award, so every correct answer adds its own entry.
				Api.Village.OfflineStore.AddOrIncreaseBeadsForChest(Guid.NewGuid().ToString(), numBeads, null);
			}

			WalkTimerController.AddMinuteToTimeRemaining();
		}
		else
		{
			SorobanAnimator.I.Angry((ICallback)host, () => {
				if (UIPrimeController.I.tutorialPanel.tutorialShown)
					UIPrimeController.I.tutorialPanel.TryAgain();
			});
		}
	}

	public override bool RestConfirmAnswer(ref int gameCount)
	{
		bool flag = base.RestConfirmAnswer(ref gameCount);
		if (!flag)
		{
			return false;
		}

		// With no OnConfirmAnswer handler, the game returns to the settings and soroban screens.
		if(OnConfirmAnswer == null)
		{
			DisplayController.I.GoSettings();
			UIPrimeController.I.GoSoroban(false);
		}
		else
		{
			UIPrimeController.I.UpdateActiveAll(false);
			OnConfirmAnswer?.Invoke();
		}

		return true;
	}

	/// <summary>
	/// offline mode beads calculation
	/// </summary>
	public virtual int CalculateEarnedBeads()
	{
		Topic topic = Session.GetTopic(gameSettings.ThemeIds.ToArray(), SorobanUtility.TOPIC_SIZE[(int)gameType]);

		float coeff = GameTopicCoefficients.GetCoefficient(Api.Types.AccessStatus.OldTopicToNew(gameSettings.GameType, topic));

		// Example: with Capacity 2, an actions entry of 5 and a coefficient of 1.2, this gives 12
		// plus BonusAmount.
		return Mathf.RoundToInt((int)gameSettings.Capacity * SorobanUtility.actionsArray[gameSettings.ActionsId] * coeff) + CorrectAnswerBonus.BonusAmount;
	}
}
