/*
 * Drives a board with a number label and an input field. It can show text, switch the field
 * between editable and read-only, and fade the label color or restore the color the label had at
 * start.
 */
using TMPro;
using UnityEngine;

public class BoardController : MonoBehaviour
{
    public TextMeshProUGUI numberText;
    public TMP_InputField inputField;

    private Color defaultColor;

    private void Start()
    {
        ResetBoard();
        defaultColor = numberText.color;
        ResetColor();
    }

    public void ActivateInput()
    {
        ActivateInput(true);
    }

    public void ActivateInput(bool isSelect)
    {
        inputField.readOnly = false;
        inputField.interactable = true;

        if (isSelect)
        {
            inputField.Select();
        }

        inputField.ActivateInputField();
    }

    public void DeactivateInput()
    {
        inputField.readOnly = true;
        inputField.interactable = false;
    }

    public void ResetBoard()
    {
        SetNumberString(string.Empty);
        TextChange(string.Empty);
    }

    public void ResetColor()
    {
        numberText.color = defaultColor;
    }

    public void SetNumberString(string numberStr)
    {
        inputField.gameObject.SetActive(true);
        numberText.gameObject.SetActive(true);
        inputField.text = string.Empty;
        numberText.text = numberStr;
    }

    public void FadeColor(float a)
    {
        // The current RGB is kept and only alpha changes, for example 0.5 for half transparency.
        SetColor(new Color(numberText.color.r, numberText.color.g, numberText.color.b, a));
    }

    public void SetColor(Color c)
    {
        numberText.color = c;
    }

    public void TextChange(string value)
    {
        // The caret gets alpha 50 while the text is non-empty and 0 when it is empty.
        inputField.caretColor = new Color32(101, 0, 0, (byte)(value.Length > 0 ? 50 : 0));
    }
}
