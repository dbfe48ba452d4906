/*
 * Concrete page controller for the setup flow. It registers itself as the singleton, adds
 * loading-popup handling, scroll reset and a layout rebuild to each page switch, and prepares
 * WiFiSetup before the start page is shown.
 */
using MelraRa.Helpers;
using UnityEngine;
using UnityEngine.UI;

namespace MelraRa.UI
{
    public class SetupPages : PagesController<SetupPages>
    {
        public LoadingPopup loadingPopup;
        [SerializeField] private Button closeBtn;

        void Awake()
        {
            base.Awake();
            // Pages are gathered by base.Awake before the instance is registered.
            SetInstance(this);

            if (Session.IS_SCHOOL_APP || Session.IS_QUAVIVEX_AR)
            {
                closeBtn.onClick.AddListener(() => Singleton<SchoolSceneManager>.I?.Continue());
            }
        }

        public override void ShowPage(UIPage page)
        {
            // Loading is turned off for a refreshable page before the null check, so even a
            // blocked switch clears the popup.
            if (_currentPage?.isRefresh ?? false)
            {
                SetLoading(false);
            }
            if (page == null)
                return;

            base.ShowPage(page);
            var scroll = page.GetComponentInChildren<ScrollRect>(true);
            if (scroll != null)
            {
                // A normalized position of 1 is the top, so each page opens scrolled up.
                scroll.verticalNormalizedPosition = 1;
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate(page.GetComponent<RectTransform>());
        }

        public void SetLoading(bool flag, string text = "", bool isButton = false)
        {
            loadingPopup.SetLoading(flag, text, isButton);
        }

        public override void ShowStartPage()
        {
            // WiFiSetup is reset, its abacus view shown and the saved popup hidden before the
            // start page's Show runs.
            Singleton<WiFiSetup>.I.Init();
            Singleton<WiFiSetup>.I.abacusSetup.SetActive(true);
            Singleton<WiFiSetup>.I.HideAlreadySavedPopup();
            base.ShowStartPage();
        }

        public override void UpdateView()
        {
            // nextButton is used here without a null check, so this controller needs one assigned;
            // its parent is activated so the base code's toggles can be seen.
            nextButton.transform.parent.gameObject.SetActive(true);
            base.UpdateView();
        }
    }
}
