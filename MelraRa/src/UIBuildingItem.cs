using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// One row of the village building list, showing name, price, built state and what the building
/// still needs, with a button that opens its description.
/// </summary>
public class UIBuildingItem : MonoBehaviour
{
    [SerializeField] private TMP_Text buildingNameText;
    [SerializeField] private TMP_Text buildingPriceText;
    [SerializeField] private TMP_Text requirementsText;
    [SerializeField] private Toggle constructed;
    [SerializeField] private Button openButton;

    private Building building;

    /// <summary>
    /// An unbuilt building that is not yet available names the required buildings still missing;
    /// one that is available but too dear says so. The button opens the description in any case.
    /// </summary>
    public void Init(Building building, int balance, System.Action<Building> onOpen)
    {
        this.building = building;
        buildingNameText.text = building.Name;
        buildingPriceText.text = building.Price.ToString();
        constructed.isOn = building.IsBuild;

        if (building.IsBuild)
        {
            requirementsText.gameObject.SetActive(false);
        }
        else if (!building.IsAvailable)
        {
            var missing = building.RequiredBuildings.Where(b => !b.IsBuild).Select(b => b.Name);
            requirementsText.text = $"{Session.GetLanguageString("RequiredBuildingsText")} {string.Join(", ", missing)}";
            requirementsText.gameObject.SetActive(true);
        }
        else if (balance < building.Price)
        {
            requirementsText.text = Session.GetLanguageString("NotEnoughBeads");
            requirementsText.gameObject.SetActive(true);
        }
        else
        {
            requirementsText.gameObject.SetActive(false);
        }

        openButton.onClick.AddListener(() => onOpen(building));
        building.OnBuildingConstruct += HandleConstructed;
    }

    private void HandleConstructed()
    {
        constructed.isOn = true;
        requirementsText.gameObject.SetActive(false);
    }

    /// <summary>
    /// The building outlives the row, so the row stops listening when it goes.
    /// </summary>
    private void OnDestroy()
    {
        if (building != null)
            building.OnBuildingConstruct -= HandleConstructed;
    }

    public void DestroyGameObject()
    {
        Destroy(this.gameObject);
    }
}
