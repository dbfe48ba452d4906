/*
 * Abacus connection status for the UI; None, value zero, is the default.
 */
using NaughtyAttributes;
using Tymski;
using TMPro;
using DG.Tweening;
using UnityEngine;
using MelraRa.WiFiHelpers;
using School;

namespace MelraRa.UI
{
    public enum AbacusState
    {
        None,
        NotFound,
        Connected,
    }
}
