/*
 * Clamps an integer input field to the range minValue to maxValue when editing ends.
 */
using TMPro;
using UnityEngine;

public class IntValidator : MonoBehaviour
{
    public TMP_InputField textMesh;

    public int minValue;

    public int maxValue;

    public void OnEndEdit(string value)
    {
        // The text is rewritten only when it differs, for example "15" becomes "10" when the range
        // is 1 to 10. Empty or non-numeric text becomes minValue.
        if(int.TryParse(value, out var result))
        {
            var correctStr = Mathf.Clamp(result, minValue, maxValue).ToString();
            if (value != correctStr)
                textMesh.text = correctStr;
        }
        else 
            textMesh.text = minValue.ToString();
    }
    
    public void Validate()
    {
        OnEndEdit(textMesh.text);
    }
}
