/*
 * Fills in one skin card. Init sets up a purchasable skin with a price and buy button or, once
 * bought, a select button. InitWeather sets up an always-owned entry that has only a select
 * button. The owning list learns of clicks through the callbacks, which receive the card's Id, and
 * then marks cards with SelectItem or UnselectItem.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UISkinItem : MonoBehaviour
{
    [SerializeField] private TMP_Text name;
    [SerializeField] private Image preview;
    [SerializeField] private GameObject priceObject;
    [SerializeField] private TMP_Text priceText;
    [SerializeField] private TMP_Text priceValue;
    [SerializeField] private Button buyButton;
    [SerializeField] private Button selectButton;
    [SerializeField] private TMP_Text selectText;
    [SerializeField] private TMP_Text selectedText;
    public int Id { get; private set; }

    private bool isBought;

    /// <summary>
    /// The localized name key is the skin name followed by "SkinText", and the price is followed by
    /// TMP sprite tag 0.
    /// </summary>
    public void Init(Skin skin, bool isSelected, Sprite skinPreview, Action<int> OnBuy = null, Action<int> onSelect = null)
    {
        Id              = skin.id;
        name.text       = Session.GetLanguageString(skin.name + "SkinText");
        priceValue.text = skin.price.ToString() + " <sprite=0>";
        priceText.text  = Session.GetLanguageString("PriceText");
        isBought        = skin.isBought;

        buyButton.GetComponentInChildren<TextMeshProUGUI>().text = Session.GetLanguageString("BuyButtotText");
        selectText.text = Session.GetLanguageString("SelectButtonText");
        selectedText.text = Session.GetLanguageString("SelectedButtonText");

        if (isBought)
        {
            preview.color = Color.white;
            priceObject.SetActive(false);
            buyButton.gameObject.SetActive(false);
            selectButton.gameObject.SetActive(true);

            if(isSelected)
                SelectItem();
            else
                UnselectItem();

        }
        else
        {
            // An unbought skin shows a dimmed preview, with each colour channel at 55%.
            preview.color = new Color(0.55f, 0.55f, 0.55f);
            priceObject.SetActive(true);
            buyButton.gameObject.SetActive(true);
            selectButton.gameObject.SetActive(false);
        }
        // Without a preview sprite, the prefab's sprite stays.
        if (skinPreview != null)
            preview.sprite = skinPreview;
            
        // These lambdas read Id at click time, not when they are added.
        buyButton        .onClick.AddListener(() => OnBuy.Invoke(Id));
        selectButton     .onClick.AddListener(() => onSelect.Invoke(Id));
    }

    public void InitWeather(int id, string nameKey, Sprite previewSprite, bool isSelected, Action<int> onSelect)
    {
        Id = id;
        // Weather entries always count as bought.
        isBought = true;

        name.text = Session.GetLanguageString(nameKey);
        preview.color = Color.white;

        priceObject.SetActive(false);
        buyButton.gameObject.SetActive(false);
        selectButton.gameObject.SetActive(true);

        selectText.text = Session.GetLanguageString("SelectButtonText");
        selectedText.text = Session.GetLanguageString("SelectedButtonText");

        if (previewSprite != null)
            preview.sprite = previewSprite;

        if (isSelected)
            SelectItem();
        else
            UnselectItem();

        // Earlier select listeners are removed, so only onSelect fires for this card.
        selectButton.onClick.RemoveAllListeners();
        selectButton.onClick.AddListener(() => onSelect.Invoke(Id));
    }

    public void DestroyGameObject()
    {
        Destroy(this.gameObject);
    }

    public void UnselectItem()
    {
        selectText.gameObject.SetActive(true);
        selectedText.gameObject.SetActive(false);
        selectButton.interactable = true;
    }

    /// <summary>
    /// The selected card's button is disabled so it cannot be chosen again; UnselectItem reverses
    /// this.
    /// </summary>
    public void SelectItem()
    {
        selectText.gameObject.SetActive(false);
        selectedText.gameObject.SetActive(true);
        selectButton.interactable = false;
    }
}
