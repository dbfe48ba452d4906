/*
 * Renders one log row. UpdateView keeps the text and enables the background only on even indices,
 * which stripes the list, and a click sends the full text to ESMonitor.OpenLog.
 */
using MelraRa.ObnoLio;
using UnityEngine;
using UnityEngine.UI;

public class LogItemView : MonoBehaviour
{
    public Text messageText;
    public Image bgImage;

    string _text;

    public void UpdateView(string text, int index)
    {
        this._text = text;
        this.messageText.text = text;
        this.bgImage.enabled = index % 2 == 0;
    }

    public void OnClick()
    {
        Singleton<ESMonitor>.I.OpenLog(_text);
    }
}
