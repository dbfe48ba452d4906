/*
 * One card tile in a grid. Init caches the card, chooses between the icon and the lock icon with
 * progress depending on whether the card is open or the user is a teacher, and requests the icon
 * sprite for visible cards. Clicks are forwarded to UICardStatPanel only for open cards, and
 * UpdateLang re-reads the title from the cache.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UICardItem : MonoBehaviour
{
    public Image closeIcon;
    public GameObject done;
    public Image icon;
    public TextMeshProUGUI progress;
    public TextMeshProUGUI title;

    [NonSerialized] public CardResponse cache;

    public void Init(CardResponse card)
    {
        cache = card;
        bool isVisible = card.IsOpen || Singleton<Session>.I.IsTeacher;
        title.text = Session.GetCardLanguageString(card.ARCode, card.Title);
        icon.gameObject.SetActive(isVisible);
        closeIcon.gameObject.SetActive(!isVisible);
        // With the new API, a card is done when issued_teacher is non-empty; with the old API,
        // when data is positive. Here && binds tighter than ||.
        done.SetActive(Session.IsNewApi && !String.IsNullOrEmpty(card.issued_teacher) || !Session.IsNewApi && card.data>0);
        progress.gameObject.SetActive(!isVisible);
        // For example, 3 filled of 8 puzzles gives "3/8". A null Puzzles array interpolates as
        // empty, giving "3/".
        progress.text = $"{card.NonZeroCount}/{card.Puzzles?.Length}";

        if (isVisible)
        {
            // Locked tiles never request a sprite.
            Session.RequestSprite(card.Icons, 100, SpriteCallback);
        }
    }

    private void LoadFromResource(CardResponse card)
    {
        // Looks for a bundled sprite named after the card title and requests it over the network
        // only if none is found.
        Sprite sprite = Resources.Load<Sprite>("ReserveIcons\\" + card.Title);
        if (sprite != null)
        {
            SpriteCallback(sprite);
            return;
        }
        else
            Session.RequestSprite(card.Icons, 100, SpriteCallback);
    }

    public void UpdateLang()
    {
        if (cache != null)
            title.text = Session.GetCardLanguageString(cache.ARCode, cache.Title);
    }

    public void OnClick()
    {
        if (cache.IsOpen)
            Singleton<UI.UICardStatPanel>.I.OnClick(this);
    }

    private void SpriteCallback(Sprite sprite)
    {
        // The sprite arrives later, so the check stops the callback from touching an icon that has
        // already been destroyed.
        if (icon != null)
            icon.sprite = sprite;
    }
}
