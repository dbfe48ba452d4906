/*
 * Runs a chalkboard arithmetic exercise: the user types an example, the board checks it and
 * animates it on the abacus, then the user types the answer and the board checks it. A click on
 * the board's collider opens the example field. Submitting that field parses the example with
 * ParseExampleString, stores exampleResult and starts the abacus animator. The animator's
 * stepsProcessingEnd event calls FinishedAnimating, which opens the result field; submitting that
 * field compares the answer with exampleResult. The string overload of Submit serves lessons
 * instead: it sends the animator's end event to LessonsController.ContinueLesson.
 */
using DG.Tweening;
using School;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AR;
using Tymski;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Api.Types;
using TMPro;

[RequireComponent(typeof(Collider))]
public class SchoolBoard : Clickable
{
    /// <summary>
    /// Characters allowed in the example field. SetAllowedNumbers replaces this default with the
    /// given digits plus the operators unlocked for the topic.
    /// </summary>
    private string allowedChars = "01234+-";
    public static string availableNumbers = "0123456789";
    private static string availableActions = "+-*";
    /// <summary>
    /// Order matters: SetMultiplicators takes a prefix of this list, so unlocking n entries allows
    /// the first n multipliers.
    /// </summary>
    private static ArrayList availableMultiplicators = new ArrayList { 2, 11, 12, 5, 6, 7, 9, 8, 4, 3 };

    public TextMeshProUGUI startText;
    public TextMeshProUGUI startGuestText;

    public TMP_InputField exampleField;
    public TMP_InputField resultField;

    public TextMeshProUGUI equalSignText;

    public Color correctColor;
    public Color incorrectColor;
    public Color typingColor;

    public AbacusController abacus;

    /// <summary>
    /// Rebuilt by SetMultiplicators on every Init; for a multiplication, ParseExampleString accepts
    /// the second operand only if it is in this list.
    /// </summary>
    private ArrayList allowedMultiplicators = new ArrayList();

    /// <summary>
    /// Written as an out value by both Submit overloads when they parse, and read when the typed
    /// answer is checked.
    /// </summary>
    private int exampleResult;
    /// <summary>
    /// Records whether FinishedAnimating is currently attached, so enabling twice does not attach
    /// it twice.
    /// </summary>
    private bool animSubscribed;

    /// <summary>
    /// Maximum digit count of the second operand for + and -, and of the first operand for *.
    /// </summary>
    private int capacity = 1;

    /// <summary>
    /// Resets the board to idle: hides the start text that does not apply to this user, locks both
    /// fields, detaches FinishedAnimating, rebuilds the multipliers, shows the start text, enables
    /// the collider and moves the camera to PreGame. Start calls it, and EndExample calls it again
    /// after a correct answer.
    /// </summary>
    public void Init()
    {
        if (Session.CheckInstance() && Session.I.IsGuest)
        {
            startText.gameObject.SetActive(false);
        }
        else
        {
            startGuestText.gameObject.SetActive(false);
        }

        exampleField.interactable = false;
        exampleField.readOnly = true;
        resultField.interactable = false;
        resultField.readOnly = true;

        // While detached, the end of an animation does not open the result field until a later
        // Submit or OnEnable attaches it again.
        SubscribeToAnimation(false, ProcessType.SchoolBoard);

        SetMultiplicators();

        ToggleBoardWork(true);
        equalSignText.gameObject.SetActive(false);

        SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.PreGame);

        if (UIPrimeController.CheckInstance()
            && UIPrimeController.I.schoolPanel != null)
        {
            UIPrimeController.I.schoolPanel.GoGeneric();
        }
    }

    /// <summary>
    /// Below topic 53, only + and - are appended. For example, "0123" with capacity 2 gives
    /// "0123+-", or "0123+-*" from topic 53 on.
    /// </summary>
    public void SetAllowedNumbers(string numbersStr, int capacity)
    {
        if (Session.MaxTopicId < 53)
            allowedChars = numbersStr + "+-";
        else
            allowedChars = numbersStr + availableActions;

        this.capacity = capacity;
    }

    /// <summary>
    /// Rebuilds the text from allowed characters only. An operator is kept only if digits precede
    /// it and no operator is in the text yet. Example: "-12+3*4" with all characters allowed drops
    /// the leading "-" and the "*", giving "12+34". Each disallowed character shows the popup once.
    /// </summary>
    public void OnExampleValueChanged(string val)
    {
        var result = string.Empty;

        for (int i = 0; i < val.Length; i++)
        {
            var symb = val[i].ToString();
            if (allowedChars.Contains(symb))
            {
                var toAdd = true;
                if (availableActions.Contains(symb))
                {
                    if (result.Length == 0)
                    {
                        toAdd = false;
                    }
                    else
                    {
                        for (int j = 0; j < availableActions.Length; j++)
                        {
                            if (result.Contains(availableActions[j].ToString()))
                            {
                                toAdd = false;
                                break;
                            }
                        }
                    }
                }

                if (toAdd)
                {
                    result += symb;
                }
            }
            else
            {
                PopupController.I.Show(Session.GetLanguageString("wrong_school_example"));
            }
        }

        exampleField.text = result;
    }

    /// <summary>
    /// Keeps only the digits 0–9, so "1a2" becomes "12".
    /// </summary>
    public void OnResultValueChange(string val)
    {
        var result = string.Empty;

        for (int i = 0; i < val.Length; i++)
        {
            var symb = val[i].ToString();
            if (availableNumbers.Contains(symb))
            {
                result += symb;
            }
        }

        resultField.text = result;
    }

    public void Submit(TMP_InputField input, Action<bool> submitCallback = null)
    {
        // Attaching here lets the end of the animation open the result field through
        // FinishedAnimating.
        SubscribeToAnimation(true, ProcessType.SchoolBoard);

        if (input.Equals(exampleField))
        {
            var exampleStr = exampleField.text.Trim();

            var splittedStrs = exampleStr.Split(availableActions.ToCharArray());
            var isExampleOk = splittedStrs.Length == 2
                              && splittedStrs[0].Length <= 4
                              && splittedStrs[1].Length <= capacity
                              && splittedStrs[0].Length > 0
                              && splittedStrs[1].Length > 0;

            // On success the field is locked and the animator starts from number0, using the steps
            // for the operation. On failure a popup is shown and the example field reopens empty.
            if (ParseExampleString(exampleStr, out var gameType, out var number0, out var number1, out exampleResult))
            {
                input.interactable = false;
                input.readOnly = true;
                RoomController.I.abacusAnimator.Init(number0,
                    AbacusAnimationHelper.GetSteps(number0, number1, gameType), true);
                submitCallback?.Invoke(true);
            }
            else
            {
                ReturnToEditing();
            }
        }
        else if (input.Equals(resultField))
        {
            var resultstr = resultField.text.Trim();
            // An empty answer reports false to the callback and reopens the result field; it is
            // not counted as a wrong answer.
            if (resultstr.Length == 0)
            {
                PopupController.I.Show(Session.GetLanguageString("empty_school_answer"));
                submitCallback?.Invoke(false);
                ActivateInput(resultField);
                return;
            }

            // A correct answer shows correctColor and, after EndExample's delay, resets the board.
            // A wrong answer shows incorrectColor and replays the same example through
            // RepeatExample.
            if (int.Parse(resultstr) == exampleResult)
            {
                resultField.textComponent.color = correctColor;
                StartCoroutine(EndExample());
            }
            else
            {
                resultField.textComponent.color = incorrectColor;
                StartCoroutine(RepeatExample());
            }

            submitCallback?.Invoke(true);
        }
    }

    public void Submit(string text, bool setFirst = false, bool nullify = false)
    {
        // Detaches FinishedAnimating and hooks ContinueLesson, so in a lesson the end of an
        // animation advances the lesson instead of opening the result field.
        SubscribeToAnimation(false, ProcessType.Lesson);

        var exampleStr = text.Trim();

        var splittedStrs = exampleStr.Split(availableActions.ToCharArray());
        var isExampleOk = splittedStrs.Length == 2
                          && splittedStrs[0].Length <= 6
                          && splittedStrs[1].Length <= 6
                          && splittedStrs[0].Length > 0
                          && splittedStrs[1].Length > 0;

        // Only the out values are used here; the length check above, with up to 6 digits per
        // operand, decides the branch.
        ParseExampleString(exampleStr, out var gameType, out var number0, out var number1, out exampleResult);

	    if (isExampleOk)
	    {
	        // With setFirst and nullify, number0 is shown directly on the abacus and the steps are
	        // animated from 0. With nullify alone, number0 is passed to the animator's Add.
	        if (setFirst && nullify)
	        {
	            abacus.AnimateNumber(number0);
	            number0 = 0;
	            RoomController.I.abacusAnimator.Init(number0, AbacusAnimationHelper.GetSteps(number0, number1, gameType), true, nullify, true);
	        }
	        else if (nullify)
	        {
	            RoomController.I.abacusAnimator.Add(number0, -1);
	        }
	        else
	        {
	            RoomController.I.abacusAnimator.Init(number0, AbacusAnimationHelper.GetSteps(number0, number1, gameType), true, nullify, true);
	        }
	    }
	    else
	    {
		    // A chain such as "5+3-2" splits into 3 parts. The numbers themselves come from
		    // LessonsController.GetOperations, and an entry that fails to parse counts as 0.
		    if (splittedStrs.Length > 2)
		    {
			    var operationsInt = LessonsController.I.GetOperations();

			    var arr = new int[splittedStrs.Length];
			    for (int i = 0; i < arr.Length; i++)
			    {
				    int.TryParse(operationsInt[i], out arr[i]);
			    }

			    // Every running total must stay within 0..999999. A negative entry that pulls the
			    // total below zero logs the lesson's step number and stops without animating.
			    var sum = 0;
			    for (int i = 0; i < arr.Length; i++)
			    {
				    sum += arr[i];
					if (sum < 0 || sum > 999999)
					{
						DebugEx.LogError($"Ошибка в примере: {LessonsController.I.CurrentState + 1}");
						return;
					}
			    }

			    if (arr.Sum() >= 0 && arr.Sum() <= 999999)
			    {
				    // The first number is placed directly on the abacus as its current value and
				    // removed, so the animator only adds the rest.
				    if (setFirst)
				    {
					    abacus.AnimateNumber(arr[0]);
					    abacus.currentNumber = arr[0];
					    arr = arr.Skip(1).ToArray();
				    }
                                
					RoomController.I.abacusAnimator.AddNumbers(arr, setFirst, nullify);
			    }
			    else
			    {
				    DebugEx.LogError($"Ошибка в примере: {LessonsController.I.CurrentState + 1}. Результат: {arr.Sum()}");
			    }
		    }
	    }
    }

    public void TypeResult()
    {
        UIPrimeController.I.schoolPanel.GoGame(resultField);
    }

    public void Answered(bool isCorrect)
    {
        resultField.textComponent.color = isCorrect ? correctColor : incorrectColor;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        SubscribeToAnimation(true, ProcessType.SchoolBoard);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        SubscribeToAnimation(false, ProcessType.SchoolBoard);
    }

    /// <summary>
    /// Reacts only when the first hit component is this board. It switches the board to editing and
    /// opens the example field.
    /// </summary>
    protected override void Clicked(Component[] components)
    {
        if (components == null || components[0] != transform)
        {
            return;
        }

        ToggleBoardWork(false);
        ActivateInput(exampleField);
    }

    void Start()
    {
        exampleField.caretColor = typingColor;
        resultField.caretColor = typingColor;

        Init();
    }

    /// <summary>
    /// Passing false always detaches FinishedAnimating; passing true attaches it only if
    /// animSubscribed says it is not attached yet. For lessons, ContinueLesson is removed before it
    /// is added, so repeated lesson submits do not stack more copies.
    /// </summary>
    void SubscribeToAnimation(bool enabled, ProcessType process)
    {
        if (!enabled)
        {
            RoomController.I.abacusAnimator.stepsProcessingEnd -= FinishedAnimating;
        }
        else if (!animSubscribed)
        {
            RoomController.I.abacusAnimator.stepsProcessingEnd += FinishedAnimating;
        }

        if (process == ProcessType.Lesson)
        {
            RoomController.I.abacusAnimator.stepsProcessingEnd -= LessonsController.I.ContinueLesson;
            RoomController.I.abacusAnimator.stepsProcessingEnd += LessonsController.I.ContinueLesson;
        }

        animSubscribed = enabled;
    }

    /// <summary>
    /// True means idle: start text visible, collider on, fields hidden. False means editing. Either
    /// way both fields are cleared and the result colour goes back to black.
    /// </summary>
    void ToggleBoardWork(bool isActivatable)
    {
        if (Session.CheckInstance() && Session.I.IsGuest)
        {
            startGuestText.gameObject.SetActive(isActivatable);
        }
        else
        {
            startText.gameObject.SetActive(isActivatable);
        }

        GetComponent<Collider>().enabled = isActivatable;

        exampleField.gameObject.SetActive(!isActivatable);
        exampleField.text = string.Empty;

        resultField.gameObject.SetActive(!isActivatable);
        resultField.text = string.Empty;
        resultField.textComponent.color = Color.black;
    }

    void ReturnToEditing()
    {
        PopupController.I.Show(Session.GetLanguageString("wrong_school_example"));

        ToggleBoardWork(false);
        ActivateInput(exampleField);
    }

    /// <summary>
    /// The operator is the first of "+", "-", "*", in that order, that appears in the string. For +
    /// the first operand may have up to 4 digits, for - up to 6, and the second operand up to
    /// capacity digits; the result must be non-negative and pass SorobanUtility.CheckExample, with
    /// the second number negated for minus. Example: "12*5" with capacity 2 and 5 allowed gives
    /// Multiply, result 60, true.
    /// </summary>
    bool ParseExampleString(string exampleStr, out GameType gameType, out int number0, out int number1, out int result)
    {
        var actionIndex = 0;
        for (int i = 0; i < availableActions.Length; i++)
        {
            if (exampleStr.Contains(availableActions[i].ToString()))
            {
                actionIndex = i;
                break;
            }
        }

        var splittedStrs = exampleStr.Split(availableActions.ToCharArray());
        var isExampleOk = splittedStrs.Length == 2 && splittedStrs[0].Length > 0 && splittedStrs[1].Length > 0;

        gameType = GameType.Plus;
        result = 0;
        number0 = 0;
        number1 = 0;

        if (!isExampleOk) return false;

        // An operand that does not parse becomes 0.
        int.TryParse(splittedStrs[0], out number0);
        int.TryParse(splittedStrs[1], out number1);

        switch (actionIndex)
        {
            case 0:
                gameType = GameType.Plus;
                result = number0 + number1;
                isExampleOk = splittedStrs[0].Length <= 4
                              && splittedStrs[1].Length <= capacity
                              && result >= 0
                              && SorobanUtility.CheckExample(number0, number1, Session.MaxTopicId);
                break;

            case 1:
                gameType = GameType.Minus;
                result = number0 - number1;
                isExampleOk = splittedStrs[0].Length <= 6
                              && splittedStrs[1].Length <= capacity
                              && result >= 0
                              && SorobanUtility.CheckExample(number0, -number1, Session.MaxTopicId);
                break;

            case 2:
                gameType = GameType.Multiply;
                result = number0 * number1;
                isExampleOk = splittedStrs[0].Length <= capacity && allowedMultiplicators.Contains(number1);
                break;
        }

        return isExampleOk;
    }

    /// <summary>
    /// Метод, устанавливающий доступные множители
    /// </summary>
    void SetMultiplicators()
    {
        // Guests get only the first multiplier, 2. Other users get none below topic 53, which
        // matches "*" not being allowed there. With the new API they get MaxTopicId - 52 entries;
        // for example, topic 55 gives 2, 11, 12. Without a Session instance the list keeps its
        // previous contents.
        if (Session.CheckInstance())
        {
            allowedMultiplicators?.Clear();
            if (Session.I.IsGuest)
            {
                allowedMultiplicators.AddRange(availableMultiplicators.GetRange(0, 1));
            }
            else
            {
                if (Session.MaxTopicId >= 53)
                {
                    if(Session.IsNewApi)
                        allowedMultiplicators.AddRange(availableMultiplicators.GetRange(0, Session.MaxTopicId - 52));
                    else
                        allowedMultiplicators.AddRange(
                            availableMultiplicators.GetRange(0,
                                AccessStatus.OldMultTopicToNormal(Session.MaxTopicId) + 1));
                }
            }
        }
    }

    /// <summary>
    /// Clears the field, sets it to editable in the typing colour and focuses it. If the school
    /// panel exists, the panel switches to game mode and the camera moves to the Settings place.
    /// </summary>
    void ActivateInput(TMP_InputField inputField)
    {
        inputField.text = string.Empty;
        inputField.textComponent.color = typingColor;
        inputField.interactable = true;
        inputField.readOnly = false;
        inputField.Select();
        inputField.ActivateInputField();
        if (UIPrimeController.I.schoolPanel != null)
        {
            UIPrimeController.I.schoolPanel.GoGame(inputField);

            SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.Settings);
        }
    }

    /// <summary>
    /// Runs on stepsProcessingEnd while attached: shows the equals sign and opens the result field.
    /// </summary>
    void FinishedAnimating()
    {
        equalSignText.gameObject.SetActive(true);
        ActivateInput(resultField);
    }

    IEnumerator EndExample()
    {
        // The delay keeps the correct-answer colour visible before the happy animation and the
        // reset.
        yield return new WaitForSeconds(2);
        SorobanAnimator.I.Happy();
        Init();
    }

    /// <summary>
    /// The example text is still in the field, so resubmitting it parses the same example, replays
    /// the animation and, through FinishedAnimating, reopens the result field.
    /// </summary>
    IEnumerator RepeatExample()
    {
        yield return new WaitForSeconds(1);
        SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.GameActionCloseView);
        yield return new WaitForSeconds(.5f);
        Submit(exampleField);
    }
}
