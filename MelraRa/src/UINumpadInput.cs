/*
 * On-screen number pad that types into a TMP_InputField and submits to an ISubmitAcceptor. Init
 * caches the child buttons once and binds the field and acceptor. Digit presses append text with
 * leading zeros stripped, backspace removes the last character, and submit raises the static
 * NumpadInputSubmit before passing control on.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UINumpadInput : MonoBehaviour, INumpadInput
{
    public static Action NumpadInputSubmit;

    [System.NonSerialized]
    public TMP_InputField inputObj;

    private ISubmitAcceptor submitTo;

    private Button[] buttons;

    public GameObject MyObject { get; private set; }
    /// <summary>
    /// Reads only the first cached button, while setting it changes every button.
    /// </summary>
    public bool IsInteractable { get { return buttons[0].IsInteractable(); } set { SetInteractable(value); } }
    public TMP_InputField InputObj { get; set; }

    public void Init(TMP_InputField inputObj, ISubmitAcceptor submitObj)
    {
        // Caches the buttons first in case Awake has not run yet, which is the case while the
        // object is still inactive.
        Init();

        this.inputObj = InputObj = inputObj;
        submitTo = submitObj;
        gameObject.SetActive(true);
        SetInteractable(true);
        inputObj.text = string.Empty;
    }

    public void SetCorrectAnswer(int answer)
    {
    }

    public void OnEnterNumber(TextMeshProUGUI numberText)
    {
        OnEnterSymbol(numberText.text);
    }

    public void OnEnterSymbol(string symbol)
    {
        // Clears the UI selection so the pressed button does not stay selected; ActivateInput
        // later gives focus back to the field.
        EventSystem.current.SetSelectedGameObject(null);
        // Input is blocked at the limit. A characterLimit of 0 means no limit.
        if(inputObj.characterLimit > 0 && inputObj.text.Length >= inputObj.characterLimit)
        {
            return;
        }

        inputObj.text += symbol;
        // Leading zeros are removed once there are two or more characters: "0" then "5" gives "5",
        // while "0" then "0" empties and becomes "0".
        var inputText = inputObj.text.Trim(' ');
        if(inputText.Length > 1)
        {
            inputText = inputText.TrimStart('0', ' ');
            if (inputText.Length == 0)
            {
                inputText = "0";
            }

            inputObj.text = inputText;
        }

        ActivateInput();
    }

    void ActivateInput()
    {
        inputObj.ActivateInputField();
        // Moves the caret and selection to the end so the next press appends rather than replacing
        // a selection.
        inputObj.selectionAnchorPosition = inputObj.text.Length;
        inputObj.selectionFocusPosition = inputObj.text.Length;
        inputObj.MoveToEndOfLine(false, false);
    }

    public void OnBackspase()
    {
        var inputString = inputObj.text;
        
        if(inputString.Length == 0)
        {
            return;
        }

        inputObj.text = inputString.Substring(0, inputString.Length - 1).Trim();
        ActivateInput();
    }

    public void OnSubmit()
    {
        NumpadInputSubmit?.Invoke();

        // An empty or blank field is submitted as "0".
        if (string.IsNullOrEmpty(inputObj.text.Trim()))
        {
            inputObj.text = "0";
        }

        submitTo.OnSubmit();
    }

    void Awake()
    {
        Init();
    }

    private void Init()
    {
        // Guarded by MyObject so the buttons are looked up only once.
        if (MyObject == null)
        {
            MyObject = gameObject;
            buttons = gameObject.GetComponentsInChildren<Button>();
        }
    }

    private void SetInteractable(bool value)
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].interactable = value;
        }
    }
}
