/*
 * Shows one interior item as a row with its name, price, built toggle and construct button. Init
 * fills the row from the item and the current balance, connects the button to the panel's callback
 * and subscribes to the item's construct event. OnDestroy removes that subscription through
 * boundItem.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UIBuildingInteriorItem : MonoBehaviour
{
    [SerializeField] private TMP_Text interiorNameText;
    [SerializeField] private TMP_Text interiorPriceText;
    [SerializeField] private TMP_Text requirementsText;
    [SerializeField] private Toggle constructed;
    [SerializeField] private Button constructButton;

    private InteriorItem boundItem;

    /// <summary>
    /// Button listeners are added on every call and never removed here, so a row should be
    /// initialised once and then destroyed rather than reused.
    /// </summary>
    public void Init(InteriorItem interiorItem, int balance, System.Action<InteriorItem> OnConstruct)
    {
        interiorNameText.text = interiorItem.Name;
        interiorPriceText.text = interiorItem.Price.ToString();
        constructed.isOn = interiorItem.IsBuild;   

        if(interiorItem.IsBuild)
        {
            constructButton.interactable = true;
            requirementsText.gameObject.SetActive(false);
        }
        else
        {
            // With 40 beads and a price of 50, the row shows the shortage message and the button
            // is disabled. A balance equal to the price is enough.
            var isConstructable = balance >= interiorItem.Price;
            if(!isConstructable) 
            {
                requirementsText.text = Session.GetLanguageString("NotEnoughBeads");
                requirementsText.gameObject.SetActive(true);
            }
            else
            {
                requirementsText.gameObject.SetActive(false);
            } 
            constructButton.interactable = isConstructable;
        }

        constructButton.onClick.AddListener(() => OnConstruct(interiorItem));
        interiorItem.OnInteriorConstruct += HandleConstructedChanged;
        boundItem = interiorItem;
    }

    private void OnDestroy()
    {
        if (boundItem != null)
        {
            boundItem.OnInteriorConstruct -= HandleConstructedChanged;
        }
    }

    /// <summary>
    /// Only the toggle changes; the button state and requirements text keep the values Init gave
    /// them.
    /// </summary>
    private void HandleConstructedChanged()
    {
        constructed.isOn = true;
    }

    public void DestroyGameObject()
    {
        Destroy(this.gameObject);
    }
}
