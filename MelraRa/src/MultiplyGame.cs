/*
 * Base for multiplication games: Init unpacks the host panel, settings, callbacks, response,
 * abacus, coroutine and UI widgets from a positional argument array. Subclasses implement answer
 * confirmation and interruption.
 */
using System;
using Api;
using TMPro;
using UnityEngine;
using JetBrains.Annotations;

public abstract class MultiplyGame : IGame
{
	/// <summary>
	/// Static, so these handlers are shared by every multiply game instance.
	/// </summary>
	public static Action OnIncorrectAnswer;
	public static Action OnConfirmAnswer;
	
	protected GameType gameType;

	protected UISorobanMultiplyPanel host;
	protected GameSettings gameSettings;
	
	protected ActiveCallbacks activeCallbacks;
	protected SequenceMultiplyResponse currentResponse;
	protected AbacusController abacusCtrl;
	protected Coroutine showTimeCrt;
	protected TextMeshProUGUI repeatText;
	protected TMP_InputField answerInput;
	protected string blinkRMethodName;

	/// <summary>
	/// -1 marks that no answer is held yet.
	/// </summary>
	protected int inputAnswerInt = -1;
	protected int nextCorrectAnswer = -1;

	public GameType GameType
	{
		get { return gameType; }
	}

	/// <summary>
	/// Arguments are cast by position from 0 to 8, so callers must pass them in exactly this order,
	/// and a wrong type throws InvalidCastException. The game type is always set to Multiply.
	/// </summary>
	public virtual void Init(params object[] args)
	{
		host = (UISorobanMultiplyPanel) args[0];
		gameSettings = (GameSettings) args[1];
		activeCallbacks = (ActiveCallbacks) args[2];
		currentResponse = (SequenceMultiplyResponse) args[3];
		abacusCtrl = (AbacusController) args[4];
		showTimeCrt = (Coroutine) args[5];
		repeatText = (TextMeshProUGUI) args[6];
		answerInput = (TMP_InputField) args[7];
		blinkRMethodName = (string) args[8];

		gameType = GameType.Multiply;
	}
	
	public abstract void OnInterrupt();
	public abstract void ConfirmAnswer(params object[] args);
	public abstract bool RestConfirmAnswer(ref int gameCount);
}
