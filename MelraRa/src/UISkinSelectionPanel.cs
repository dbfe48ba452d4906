/*
 * Builds a list of skin cards from SkinsApi and marks the stored selected skin. On selection it
 * updates every card, stores the choice and applies it through SkinManager. Init and
 * OnLanguageChange both destroy the current cards and rebuild them, which also refreshes their
 * localized texts.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UISkinSelectionPanel : MonoBehaviour
{
    [SerializeField] private List<Sprite> skinPreviews;
    [SerializeField] private GameObject skinItemPrefab;
    [SerializeField] private GameObject skinMysteriousItemPrefab;
    [SerializeField] private RectTransform content;
    private UISkinItem[] uISkinItems;
    int selectedSkinId;

    public void Init()
    {
        ClearUI();
        InitializeUI();
    }

    private void ClearUI()
    {
        if (uISkinItems == null)
            return;

        foreach (var uiItem in uISkinItems)
            uiItem.DestroyGameObject();

        uISkinItems = null;
    }

    public void InitializeUI()
    {
        // AddItem compares each skin against selectedSkinId at the moment it runs. This callback
        // must already have set the value by then for the right card to be marked.
        Api.Village.OfflineStore.GetSelectedSkinId(skinId => selectedSkinId = skinId);
        SkinsApi.GetGrandfatherSkins(skins =>
        {
            uISkinItems = new UISkinItem[skins.Count];
            for (int i = 0; i < skins.Count; i++)
                uISkinItems[i] = AddItem(skins[i]);
        });

    }

    public UISkinItem AddItem(Skin skin)
    {
        GameObject item = Instantiate(skinItemPrefab, content);
        item.transform.localScale = Vector3.one;
        UISkinItem uISkinItem = item.GetComponent<UISkinItem>();
        // The preview is the sprite whose name equals the skin name, or null so the card keeps its
        // prefab sprite.
        uISkinItem.Init(skin, skin.id == selectedSkinId, skinPreviews.FirstOrDefault(x => x.name == skin.name), Buy, Select);
        return uISkinItem;
    }

    /// <summary>
    /// Cards created here are not stored in uISkinItems, so ClearUI and Select do not reach them.
    /// </summary>
    public UISkinItem AddMysteriousItem()
    {
        GameObject item = Instantiate(skinMysteriousItemPrefab, content);
        item.transform.localScale = Vector3.one;
        
        return item.GetComponent<UISkinItem>();
    }

    public void OnLanguageChange()
    {
        ClearUI();
        InitializeUI();
    }

    public void Buy(int id)
    {
        Debug.LogError("Buy: " + id);
    }

    /// <summary>
    /// The card with a matching Id is marked selected and all others unselected. The choice is then
    /// stored offline and applied to the skin.
    /// </summary>
    public void Select(int id)
    {
        foreach(var uiItem in uISkinItems)
        {
            if (uiItem.Id == id)
                uiItem.SelectItem();
            else
                uiItem.UnselectItem();
        }

        Api.Village.OfflineStore.SelectFatherSkin(id);
        Api.Village.OfflineStore.SetSelectedSkin(true);
        SkinManager.I.ChangeSkin(id);
    }
}
