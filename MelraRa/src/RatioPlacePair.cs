using System;
using UnityEngine;

/// <summary>
/// Класс, реализующий пару соотношение экрана - место камеры.
/// </summary>
[Serializable]
public class RatioPlacePair
{
    [SerializeField] private ScreenFormat ratio;
    [SerializeField] private Transform place;

    public ScreenFormat Ratio => ratio;
    public Transform Place => place;
}
