/*
 * Cleans a TextMeshPro number field while it is being edited: it drops minus signs, trims spaces
 * and strips leading zeros.
 */
using TMPro;
using UnityEngine;

public class InputFilter : MonoBehaviour
{
    TMP_InputField input;

    void Awake()
    {
        input = GetComponent<TMP_InputField>();
    }

    public void OnValueChanged(string text)
    {
        if (input == null)
            return;

        input.text = text.Replace("-", string.Empty);

        var str = input.text.Trim(' ');
        // Single characters are left alone. Longer text loses its leading zeros, for example "007"
        // becomes "7", while "00" becomes "0" instead of empty.
        if (str.Length > 1)
        {
            str = str.TrimStart(new []{'0', ' '});

            if (str.Length == 0)
                str = "0";

            input.text = str;
        }
    }
}
