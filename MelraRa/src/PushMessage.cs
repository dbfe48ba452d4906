/*
 * Serializable push notification holding only its text.
 */
using System;
using UnityEngine;

[Serializable]
public class PushMessage
{
    public string text = string.Empty;
}
