using System;
using UnityEngine;

/// <summary>
/// One weather of a season: its id, the language key and icon of its menu item, the scene object
/// that shows it and the sound that plays during a walk.
/// </summary>
[Serializable]
public class WeatherPreset
{
    public string id;
    public string displayNameKey;
    public Sprite icon;
    public GameObject effect;
    public AudioClip audio;
}
