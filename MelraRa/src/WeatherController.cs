using System.Linq;
using Saves;
using UnityEngine;

/// <summary>
/// The village weather. The season comes from the loaded village; of its weathers the chosen one
/// is shown, and its sound plays while the grandfather walks. Season and choice are kept in the
/// save file.
/// </summary>
public class WeatherController : Singleton<WeatherController>
{
    [SerializeField] private SeasonWeatherSet[] seasons;
    [SerializeField] private AudioSource audioSource;

    public SeasonWeatherSet SeasonWeathers { get; private set; } = new SeasonWeatherSet();
    public string SelectedWeatherId { get; private set; }

    private WeatherPreset selectedPreset;

    private static SaveFile SaveFile
    {
        get
        {
            SaveManager.InitSaveFile();
            return SaveManager.currentSave;
        }
    }

    /// <summary>
    /// The choice saved for the same season is kept; another season starts from its default. A
    /// season with no set of its own has only an empty default.
    /// </summary>
    public void SetWeatherEffect(string seasonId)
    {
        SeasonWeathers = seasons.FirstOrDefault(s => s.seasonId == seasonId) ?? new SeasonWeatherSet { seasonId = seasonId };
        string weatherId = SaveFile.seasonId == seasonId ? SaveFile.weatherId : null;
        SaveFile.seasonId = seasonId;
        SelectWeather(weatherId);
    }

    /// <summary>
    /// An id that the season does not offer selects its default.
    /// </summary>
    public void SelectWeather(string id)
    {
        selectedPreset = SeasonWeathers.available.FirstOrDefault(p => p.id == id) ?? SeasonWeathers.defaultPreset;
        SelectedWeatherId = selectedPreset.id;

        foreach (SeasonWeatherSet season in seasons)
        {
            foreach (WeatherPreset preset in season.available.Append(season.defaultPreset))
            {
                if (preset.effect != null)
                    preset.effect.SetActive(preset == selectedPreset);
            }
        }

        SaveFile.weatherId = SelectedWeatherId;
        SaveFile.Save();

        // A change during a walk switches the sound at once.
        if (audioSource.isPlaying)
            PlayAudio();
    }

    public void PlayAudio()
    {
        audioSource.Stop();
        audioSource.clip = selectedPreset?.audio;
        if (audioSource.clip != null)
            audioSource.Play();
    }

    public void StopAudio()
    {
        audioSource.Stop();
    }
}
