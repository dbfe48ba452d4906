/*
 * Lists the user's cards in a panel and shows a large preview of a card's icons on demand. Each
 * enable subscribes to language changes, clears the list and fetches cards, through Api.UserApi or
 * PuzzleManager depending on Session.IsNewApi. The callback hands the cards to PuzzleManager and
 * spawns one UICardItem per shown card. Disabling removes the language handler, and clicking an
 * item requests its sprite through Session and shows it when the callback arrives.
 */
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;


namespace UI
{
    public class UICardStatPanel : Singleton<UICardStatPanel>
    {
        public RectTransform cardsContent;
        public UICardItem itemCardPrefab;
        public TextMeshProUGUI enableButtonText;
        private CardResponse[] cachedCards;
        public GameObject cardPrevImageParent;
        public Image cardPrevImage;
        public GameObject loadingImage;
        public GameObject noCardsText;
        private string latestIcons;
        public Sprite transparentSprite;

        public void CloseStatPanel()
        {
            SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.PreGame);
        }

        internal void OnClick(UICardItem uiCardItem)
        {
            // The preview opens at once with a transparent sprite and a loading indicator until
            // SpriteCallback replaces them.
            cardPrevImage.sprite = transparentSprite;
            cardPrevImageParent.SetActive(true);
            loadingImage.SetActive(true);
            latestIcons = uiCardItem.cache.Icons;
            Session.I.RequestSprite(latestIcons, SpriteCallback);
        }

        public void ClosePreview()
        {
            latestIcons = null;
            loadingImage.SetActive(false);

            cardPrevImageParent.SetActive(false);
        }

        private void OnDisable()
        {
            Session.OnLanguageChange -= UpdateLocalization;
        }

        public void ShowStatPanel()
        {
            SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.GameActionOverallView);
        }

        private void AddCardItem(CardResponse cardResponse)
        {
            var newItem = Instantiate(itemCardPrefab, cardsContent);
            newItem.Init(cardResponse);
        }

        /// <summary>
        /// Null or empty input only shows the no-cards text and returns, leaving existing items in
        /// place.
        /// </summary>
        private void CardStatCallback([CanBeNull] CardResponse[] cards)
        {
            if (cards == null || cards.Length == 0)
            {
                noCardsText.SetActive(true);
                return;
            }

            noCardsText.SetActive(false);
            cachedCards = cards;

            // PuzzleManager receives every card, before any filtering.
            PuzzleManager.I.allCards = cards.ToList();

            ClearList();
            // Teachers see all cards; other users see only cards that are issued or in processing.
            var list = Session.I.IsTeacher 
                ? cards.ToList()
                : cards.Where(response => response.Issued || response.processing).ToList();
            // OrderBy on a bool puts false first and is stable, so processing cards move to the
            // end and the rest keep their order; the first processing card then updates the
            // puzzle.
            list = list.OrderBy(response => response.processing).ToList();
            var processingCard = list.Find(response => response.processing);
            if (processingCard != null)
                PuzzleManager.I.UpdatePuzzle(processingCard);
 
            if (list == null || list.Count == 0)
            {
                noCardsText.SetActive(true);
                return;
            }

            foreach (var card in list)
                AddCardItem(card);
        }
        
        private void CardStatCallback(CardResponse[] cards, bool updateIcon = true)
        {
            cachedCards = cards;
            PuzzleManager.I.allCards = cards.ToList();
            ClearList();
            // Cards are de-duplicated by _id, and issued cards come first because the key !Issued
            // is false for them.
            foreach (var card in cards.DistinctBy(response => response._id).OrderBy(response => !response.Issued).ToList()) 
                AddCardItem(card);
        }

        private void ClearList()
        {
            // Children are destroyed from the last index down, so the indices still to visit are
            // not disturbed.
            for (var i = cardsContent.childCount - 1; i >= 0; i--)
            {
                Destroy(cardsContent.GetChild(i).gameObject);
            }
        }

        private void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable keeps one handler for each enabled
            // period.
            Session.OnLanguageChange += UpdateLocalization;
            ClearList();
            UpdateView();
        }
        private void UpdateView()
        {
            enableButtonText.text = Session.GetLanguageString("Enable");

            
            if (Session.IsNewApi)
            {
                Api.UserApi.GetCards((list =>
                {
                    // With one argument, C# picks the CardStatCallback overload without the
                    // optional parameter; a null list becomes a null array, which shows the
                    // no-cards text.
                    CardStatCallback(list?.ToArray());
                }));
                return;
            }

            PuzzleManager.I.RequestStat(CardStatCallback);
        }

        private void UpdateLocalization()
        {
            enableButtonText.text = Session.GetLanguageString("Enable");
            
            // Each existing item refreshes its own text, and PuzzleManager then refreshes its
            // warning.
            foreach (var cardItem in cardsContent.GetComponentsInChildren<UICardItem>())
            {
                cardItem.UpdateLang();
            }
            
            PuzzleManager.I.UpdateWarning();

        }
        
        void SpriteCallback(Sprite sprite)
        {
            // Hides the loading indicator and shows the received sprite in the preview.
            loadingImage.SetActive(false);
            cardPrevImage.sprite = sprite;
        }
    }
}
