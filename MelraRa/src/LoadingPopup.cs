/*
 * Shows or hides the loading popup with a text and an optional button, and logs whenever the text
 * changes.
 */
using TMPro;
using Utils;
using UnityEngine;

public class LoadingPopup : MonoBehaviour
{
    public GameObject loadingButton;
    public TMP_Text loadingText;

    public void SetLoading(bool flag, string text = "", bool isButton = false)
    {
        // The comparison runs before the assignment, so repeated calls with the same text log
        // nothing.
        var loadingChanged = loadingText.text != text;
        loadingText.text = text;
        loadingButton.SetActive(isButton);
        gameObject.SetActive(flag);

        if (loadingChanged)
            if (flag)
                DebugEx.Log("Setup loading:" + text);
            else
                DebugEx.Log("Setup hide:" + text);
    }
}
