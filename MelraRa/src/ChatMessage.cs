/*
 * Holds one chat line and writes the given string into its text field.
 */
using NaughtyAttributes;
using TMPro;
using UnityEngine;

public class ChatMessage : MonoBehaviour
{
    [SerializeField] private TMP_Text messageText;

    public void SetText(string str)
    {
        messageText.text = str;
    }
}
