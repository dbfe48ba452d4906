using System;
using System.Collections.Generic;

/// <summary>
/// The weathers of one season (a "Summer", "Snow", "Spring" or "Autumn" village): the default one
/// and the others the player may choose.
/// </summary>
[Serializable]
public class SeasonWeatherSet
{
    public string seasonId;
    public WeatherPreset defaultPreset = new WeatherPreset();
    public List<WeatherPreset> available = new List<WeatherPreset>();
}
