/*
 * Base class for setup pages that ties each page to the SetupPages loading popup and to immediate
 * layout rebuilding. Show logs, shows the page, rebuilds its layout and runs Refresh for
 * refreshable pages; Hide ends any loading those pages started. SetLoading only has an effect for
 * the page that SetupPages currently shows.
 */
using MelraRa.Helpers;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace MelraRa.UI
{
    public class Page : UIPage
    {
        RectTransform _layoutRoot;

        /// <summary>
        /// Hides the base member with new, so it applies only through a Page reference: true when
        /// this page is active and the loading popup is showing, and false when no SetupPages
        /// instance exists.
        /// </summary>
        public new bool IsLoading
        {
            get
            {
                if (gameObject.activeSelf)
                {
                    return Singleton<SetupPages>.I?.loadingPopup.gameObject.activeSelf ?? false;
                }
                else
                {
                    return false;
                }
            }
        }

        public override void Hide()
        {
            DebugEx.Log("Hide page: " + GetType().Name);
            base.Hide();
            // Clears the loading state a refreshable page may have left on when it is hidden
            // early.
            if (isRefresh)
            {
                LoadingDone();
            }

		}

        public override void Show()
        {
            DebugEx.Log("Show page: " + GetType().Name);
            base.Show();
            // Rebuilt before Refresh so that refresh logic sees up-to-date sizes.
            LayoutRebuilder.ForceRebuildLayoutImmediate(gameObject.GetComponent<RectTransform>());

            if (isRefresh)
            {
                Refresh();
            }
        }

        public virtual void SetLoading(string text, bool isButton = false)
        {
            // Requests from pages that are not current are ignored, so a background page cannot
            // cover the visible one.
            if (Singleton<SetupPages>.I.GetCurrentPage() == this)
            {
                Singleton<SetupPages>.I.SetLoading(true, text, isButton);
            }
        }

        /// <summary>
        /// Runs on every GUI event, rebuilding the layout each time; the RectTransform is looked up
        /// once and cached.
        /// </summary>
        void OnGUI()
        {
            if(!_layoutRoot)
            {
                _layoutRoot = gameObject.GetComponent<RectTransform>();
            }
            LayoutRebuilder.ForceRebuildLayoutImmediate(_layoutRoot);
        }

        public void MarkLayoutForRebuild()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
        }
    }
}
