using NUnit.Framework;
using System;
using TMPro;
using UnityEngine;

public class EditorCheck : MonoBehaviour
{
    public TextMeshProUGUI copyrightText;
    private void Awake()
    {
        var todayYear = DateTime.Now.Year;
        Assert.That(copyrightText.text, Does.Contain(todayYear.ToString()));
    }
}
