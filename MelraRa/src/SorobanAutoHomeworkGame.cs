/*
 * Handles each answer in an automatic homework run on top of PlusMinusGame. ConfirmAnswer checks
 * the typed number, colours the board, grants a timer bonus when the answer is right and records
 * the result with HomeworkController. It then queues a reaction animation and possibly a
 * sushi-eating event. A wrong replay attempt opens the another-try panel. RestConfirmAnswer
 * finishes the homework when the auto timer has run out, and otherwise starts the next round.
 */
using AR.Utils;

using UnityEngine;

public class SorobanAutoHomeworkGame : PlusMinusGame
{
	private RectTransform anotherTryPanel;

	public override void Init(params object[] args)
	{
		base.Init(args);
		// Index 12 of the Init arguments carries the retry panel.
		anotherTryPanel = (RectTransform)args[12];
	}

	public override void OnInterrupt()
	{
		base.OnInterrupt();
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
		// The host must be a Replay, or this cast throws.
		bool isReplay = ((Replay)host).IsReplay;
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
		if (!isReplay)
		{
			// Outside a replay, the correct answer replaces the typed one on the board.
			boardCtrl.SetNumberString(localNextCorrectAnswer.ToString());
		}
		if (isCorrectAnswer)
		{
			float timeBonus = SorobanUtility.GetBonusTime(delay, sequence.Length);
			Session.I.UpdateTimerOnCorrectAnswer(timeBonus);
		}

		// During a replay, a wrong answer is not recorded; only a correct one is saved.
		if (isCorrectAnswer || !isReplay)
		{
			activeCallbacks.Add(CallbackAction.DataSave);
			HomeworkController.I.RegisterResult(gameType, (ICallback)host, localNextCorrectAnswer, inputAnswerInt, 0, 0);
		}

		activeCallbacks.Add(CallbackAction.Animation);
		if (isCorrectAnswer)
		{
			if (!Session.I.IsWinStreakBonus)
			{
				SorobanAnimator.I.Happy((ICallback)host);
				AudioController.I.PlayCorrectAnswer();
			}
			else
			{
				SorobanAnimator.I.Dance(0, (ICallback)host);
			}
		}
		else
		{
			SorobanAnimator.I.Angry((ICallback)host);
			AudioController.I.PlayWrongAnswer();
		}
		// Each extra Animation callback means one more notification is expected, here from the
		// sushi event.
		if (TableManager.I.CheckSushiEatingEvent((ICallback)host))
		{
			activeCallbacks.Add(CallbackAction.Animation);
		}
	
		// A replay answer that differs from args[0] adds SubmitWait, so the round waits on the
		// retry panel.
		if (
			(int)args[0] != inputAnswerInt && isReplay
			)
		{
			activeCallbacks.Add(CallbackAction.SubmitWait);
			anotherTryPanel.gameObject.SetActive(value: true);
		}
	}

	public override bool RestConfirmAnswer(ref int gameCount)
	{
		bool flag = base.RestConfirmAnswer(ref gameCount);
		if (!flag)
		{
			return false;
		}
		// The cast truncates, so a timer of 0.7 counts as 0 and ends the homework.
		if ((int)Session.I.AutoHWTimer <= 0)
		{
			HomeworkController.I.FinishAutoHomework();
		}
		else
		{
			HomeworkController.I.Init(false);
		}
		return true;
	}
}
