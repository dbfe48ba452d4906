/*
 * Serializable feedback message holding project, message text and user name.
 */
using System;
using UnityEngine;

[Serializable]
public class Feedback
{
    public string project = string.Empty;

    public string message = string.Empty;

    public string user_name = string.Empty;
}
