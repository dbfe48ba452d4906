/*
 * Implements the numpad interface by typing straight into the input field, with a single child
 * Button standing in for interactability.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIKeyboardInput : MonoBehaviour, INumpadInput
{
    /// <summary>
    /// Set in Start together with button, so both are null until Start has run.
    /// </summary>
    public GameObject MyObject { get; private set; }
    public bool IsInteractable
    {
        get => button.IsInteractable();
        set => SetInteractable(value);
    }
    public TMP_InputField InputObj { get; set; }

    private ISubmitAcceptor submitTo;
    private Button button;
    private TMP_InputField inputObj;

    public void Init(TMP_InputField inputObj, ISubmitAcceptor submitObj)
    {
        this.inputObj = InputObj = inputObj;
        submitTo = submitObj;
        MyObject.SetActive(true);
        SetInteractable(true);
        inputObj.text = string.Empty;
    }

    public void OnBackspase()
    {
    }

    public void OnEnterNumber(TextMeshProUGUI numberText)
    {       
    }

    public void OnEnterSymbol(string symbol)
    {
    }

    public void OnSubmit()
    {
        // Empty or whitespace-only text is replaced by "0", so the acceptor always receives some
        // text; for example, "  " becomes "0".
        if(string.IsNullOrEmpty(inputObj.text.Trim()))
        {
            inputObj.text = "0";
        }
        submitTo.OnSubmit();
    }

    public void SetCorrectAnswer(int answer)
    {       
    }

    void Start()
    {
        MyObject = gameObject;
        button = gameObject.GetComponentInChildren<Button>();
    }

    void SetInteractable(bool value)
    {
        button.interactable = value;
    }
}
