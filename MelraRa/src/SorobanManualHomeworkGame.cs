/*
 * Handles answers in manual homework on top of PlusMinusGame. It checks and colours the typed
 * answer and grants a timer bonus when it is right. It saves the answer through the soroban panel
 * unless repeat is set and the answer is wrong, then queues a happy, dance or angry reaction.
 * RestConfirmAnswer continues the manual homework after each finished round.
 */
using UnityEngine;

public class SorobanManualHomeworkGame : PlusMinusGame
{
	public override void OnInterrupt()
	{
		base.OnInterrupt();
		// Mandatory homework cannot be left, so interrupting returns to the homework screen
		// instead of quitting.
		if (HomeworkController.I.IsCurrentHomeworkMandatory)
		{
			GameSelection.I.GoHomework(init: true);
			return;
		}
		PopupController.I.Show(Session.GetLanguageString("leave_homework", ""), 4f, PopupType.Default, null, null, null);

		UIPrimeController.I.sorobanPanel.OnReset();
		HomeworkController.I.QuitHomework();

		gameSettings.CalculateId = 2;

		UIPrimeController.I.GoTimerPanel(false);
		DisplayController.I.GoSettings();
		UIPrimeController.I.GoSoroban(false);
	}

	public override void ConfirmAnswer(params object[] args)
	{
		base.ConfirmAnswer(args);
		inputAnswerInt = -1;
		bool flag = int.TryParse(boardCtrl.inputField.text, out inputAnswerInt);
		bool isCorrectAnswer = flag && localNextCorrectAnswer == inputAnswerInt;
		boardCtrl.SetNumberString(inputAnswerInt.ToString());

		if (isCorrectAnswer)
		{
			boardCtrl.SetColor(Color.green);
		}
		else
		{
			boardCtrl.SetColor(Color.red);
		}
		// Without repeat, the correct answer replaces the typed one on the board.
		if (!repeat)
		{
			boardCtrl.SetNumberString(localNextCorrectAnswer.ToString());
		}
		if (isCorrectAnswer)
		{
			float timeBonus = SorobanUtility.GetBonusTime(delay, sequence.Length);
			Session.I.UpdateTimerOnCorrectAnswer(timeBonus);
		}
		// During a repeat, only correct answers are saved.
		if (isCorrectAnswer || !repeat)
		{
			activeCallbacks.Add(CallbackAction.DataSave);
			UIPrimeController.I.sorobanPanel.RegisterResult(localNextCorrectAnswer, inputAnswerInt, (ICallback)host, null);
		}

		activeCallbacks.Add(CallbackAction.Animation);
		if (isCorrectAnswer)
		{
			if (!Session.I.IsWinStreakBonus)
			{
				SorobanAnimator.I.Happy((ICallback)host);
			}
			else
			{
				SorobanAnimator.I.Dance(0, (ICallback)host);
			}
		}
		else
		{
			SorobanAnimator.I.Angry((ICallback)host);
		}
	}

	public override bool RestConfirmAnswer(ref int gameCount)
	{
		bool flag = base.RestConfirmAnswer(ref gameCount);
		if (!flag)
		{
			return false;
		}
		HomeworkController.I.ContinueManualHomework();
		return true;
	}
}
