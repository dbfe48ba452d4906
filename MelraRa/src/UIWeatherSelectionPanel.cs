/*
 * Lists weather presets as selectable items. Init and language changes rebuild the list from
 * WeatherController, with the default preset first and the available ones after it. Select applies
 * a preset by index and moves the highlight.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIWeatherSelectionPanel : MonoBehaviour
{
    [SerializeField]
    private GameObject weatherItemPrefab;
    [SerializeField]
    private RectTransform content;

    /// <summary>
    /// Parallel lists in which item i shows presets[i]; Select relies on this.
    /// </summary>
    private readonly List<UISkinItem> weatherItems = new List<UISkinItem>();
    private readonly List<WeatherPreset> presets = new List<WeatherPreset>();

    public void Init()
    {
        // Clearing first keeps repeated calls from duplicating items.
        ClearUI();
        InitializeUI();
    }

    private void ClearUI()
    {
        foreach (var item in weatherItems)
        {
            // Skips items that Unity already reports as destroyed.
            if(item != null)
            {
                item.DestroyGameObject();
            }
        }
        weatherItems.Clear();
        presets.Clear();
    }

    public void InitializeUI()
    {
        WeatherController weatherController = Singleton<WeatherController>.I;
        SeasonWeatherSet weathers = weatherController.SeasonWeathers;
        presets.Add(weathers.defaultPreset);
        presets.AddRange(weathers.available);

        string selectedId = weatherController.SelectedWeatherId;
        for (int i = 0; i < presets.Count; i++)
        {
            // An item starts highlighted when its preset id equals the controller's selected id.
            weatherItems.Add(AddItem(i, presets[i], presets[i].id == selectedId));
        }
    }

    private UISkinItem AddItem(int index, WeatherPreset weatherPreset, bool isSelected)
    {
        var go = Instantiate(weatherItemPrefab, content);
        // Scale is reset to one after the item is parented under content.
        go.transform.localScale = Vector3.one;
        var weatherItem = go.GetComponent<UISkinItem>();
        weatherItem.InitWeather(index, weatherPreset.displayNameKey, weatherPreset.icon, isSelected, Select);
        return weatherItem;
    }

    /// <summary>
    /// Rebuilds the whole list, the same as Init.
    /// </summary>
    public void OnLanguageChange()
    {
        ClearUI();
        InitializeUI();
    }

    public void Select(int index)
    {
        // Out-of-range indices return without changing the selection or the highlight.
        if (index < 0 || index >= presets.Count)
        {
            return;
        }

        // Apply selection
        Singleton<WeatherController>.I.SelectWeather(presets[index].id);

        // Update highlight
        for (int i = 0; i < weatherItems.Count; i++)
        {
            if (i == index)
            {
                weatherItems[i].SelectItem();
            }
            else
            {
                weatherItems[i].UnselectItem();
            }
        }
    }
}
