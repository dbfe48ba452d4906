/*
 * Declares two empty marker attributes that can go on any target and only tag code.
 */
using System;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using TeacherPro;
using UnityEngine;

namespace MelraRa.Utils
{
    [AttributeUsage(AttributeTargets.All)]
    public class SetupWiFiAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public class ForTestAttribute : Attribute
    {
    }
}
