/*
 * Base for addition and subtraction games. Init unpacks settings, the number sequence and UI from
 * a positional argument array, and ConfirmAnswer records the expected answer. RestConfirmAnswer
 * then decides whether to repeat the same game, move to the next one, or report the series
 * finished.
 */
using System;
using Api;
using Api.Types;
using School;
using Saves;
using TMPro;
using UnityEngine;

public abstract class PlusMinusGame : IGame
{
	public static Action OnIncorrectAnswer;
	public static Action OnConfirmAnswer;
	
	protected object host;
	protected GameSettings gameSettings;
	protected int[] sequence;
	protected GameType gameType;
	protected float delay;
	protected bool repeat, oneString;

	protected string date;

	protected BoardController boardCtrl;
	protected TextMeshProUGUI repeatText;
	protected TMP_InputField answerInput;

	protected int inputAnswerInt = -1;
	protected int localNextCorrectAnswer = -1;
	GameSequence questSequence;
	protected string blinkRMethodName;

	protected ActiveCallbacks activeCallbacks;

	public NewDataStat _newStat;

	public GameType GameType
	{
		get { return gameType; }
	}

	/// <summary>
	/// Index 12 is never read, and index 14 is optional, leaving questSequence null when absent.
	/// Each cast throws if the caller's order or types differ.
	/// </summary>
	public virtual void Init(params object[] args)
	{
		host = args[0];
		gameSettings = (GameSettings) args[1];
		sequence = (int[]) args[2];
		gameType = (GameType) args[3];
		delay = (float) args[4];
		repeat = (bool) args[5];
		oneString = (bool) args[6];
		date = (string) args[7];
		activeCallbacks = (ActiveCallbacks) args[8];
		boardCtrl = (BoardController) args[9];
		repeatText = (TextMeshProUGUI) args[10];
		blinkRMethodName = (string) args[11];
		answerInput = (TMP_InputField) args[13];
		questSequence = args.Length > 14 ? (GameSequence) args[14] : null;
	}

	public virtual void OnInterrupt()
	{
		Session.I.PlayingStopped();
	}

	public virtual void ConfirmAnswer(params object[] args)
	{
		localNextCorrectAnswer = (int) args[0];
		if (Session.ShowAnimation)
		{
			SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.PreGame);
		}
	}

	/// <summary>
	/// Returns true only when the last game of the series is done. A wrong answer with repeat on
	/// reuses the same game without lowering gameCount. Otherwise gameCount drops by one, so 3
	/// becomes 2 and the next game starts. host must be a MonoBehaviour that implements IReusable.
	/// </summary>
	public virtual bool RestConfirmAnswer(ref int gameCount)
	{
		((MonoBehaviour) host).CancelInvoke(blinkRMethodName);
		repeatText.gameObject.SetActive(false);

		if (localNextCorrectAnswer != inputAnswerInt && repeat)
		{
			((IReusable) host).Reuse();
			return false;
		}
		
		Session.I.PlayingStopped();
		
		gameCount--;
		Singleton<UIPrimeController>.I.sorobanPanel.GamePlayed();
		boardCtrl.numberText.gameObject.SetActive(false);
		boardCtrl.inputField.gameObject.SetActive(false);

		if (gameCount > 0)
		{
			((IReusable) host).NextGame();
			return false;
		}

		return true;
	}
}
