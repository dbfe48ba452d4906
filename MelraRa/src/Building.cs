/*
 * A constructible building whose visibility follows its built state. Setting IsBuild shows or
 * hides the GameObject. When set to true it also raises OnBuildingConstruct and applies the
 * Bonuses array once. Type and the localized Name come from the GameObject name.
 * BuildingBonusProvider assigns Bonuses from Type, and they must be in place before a true
 * assignment for them to take effect.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class Building : MonoBehaviour
{
    [field: SerializeField] public int Id { get; set; }
    
    /// <summary>
    /// The text before the first parenthesis, trimmed: 'Farmhouse (2)' gives 'Farmhouse'.
    /// </summary>
    public string Type => gameObject.name.Split('(', ')')[0].Trim();
    public string Name
    {
        get
        {
            string[] splitName = gameObject.name.Split('(', ')');
            string type = splitName[0].Trim();
            // For 'Farmhouse (2)' the split yields 'Farmhouse ', '2', '' and Name becomes the
            // localized type plus ' 2'; without parentheses only the localized type is returned.
            string number = splitName.Length > 1 ? splitName[1] : string.Empty;

            if (!string.IsNullOrEmpty(number))
            {
                return $"{Session.GetLanguageString(type)} {number}";
            }
            else
            {
                return Session.GetLanguageString(type);
            }
        }
    }

    [field: SerializeField] public int Price { get; set; }
    [field: SerializeField] public bool IsAvailable { get; set; }
    [field: SerializeField] public Building[] RequiredBuildings { get; set; }
    [field: SerializeField] public int[] RequiredIds { get; set; }
    [field: SerializeField] public Transform CameraPosition { get; set; }
    [field: SerializeField] public IBuildingBonus[] Bonuses { get; set; }

    [SerializeField] public Transform ExitHouseSpawnPoint;
    
    public bool IsBuild
    {
        get => isBuild;
        set
        {
            isBuild = value;
            gameObject.SetActive(isBuild);

            if (isBuild)
            {
                OnBuildingConstruct?.Invoke();
                ApplyBonuses();
            }
        }
    }
    public event System.Action OnBuildingConstruct;

    [SerializeField] private bool isBuild;
    private bool bonusesApplied;

    private void Start()
    {
        // Syncs the active state with the serialized flag without raising the event or applying
        // bonuses.
        gameObject.SetActive(isBuild);
    }

    private void ApplyBonuses()
    {
        // bonusesApplied stays false while Bonuses is null, so a later true assignment made after
        // Bonuses is set still applies them; once applied, repeat assignments only raise the
        // event.
        if (Bonuses == null || bonusesApplied)
            return;

        foreach (IBuildingBonus bonus in Bonuses)
        {
            bonus.ApplyBonus(this);
        }

        bonusesApplied = true;
    }
}
