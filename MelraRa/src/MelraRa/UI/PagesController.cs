/*
 * Generic page switcher that is also the singleton for its subclass: Awake gathers every UIPage
 * under it, inactive ones included, and one page is shown at a time. ShowPage hides the active
 * pages, records the new current page, shows it and recomputes the navigation buttons; NextPage
 * and PreviousPage ask the current page for its neighbour and go through ShowPage. PreviousPage,
 * Refresh, UpdateView and StopLoading need a page to have been shown first.
 */
using JetBrains.Annotations;
using MelraRa.Helpers;
using System.Linq;
using UnityEngine;
using Utils;

namespace MelraRa.UI
{
    public class PagesController<T1> : Singleton<T1> where T1 : MonoBehaviour
    {
        UIPage[] _pages;
        protected UIPage _currentPage;

        public UIPage startPage;
        public GameObject nextButton, previousButton, refreshButton;

        protected virtual void Awake()
        {
            Init();
        }

        public void Init()
        {
            // Pages added under this object later are not found until Init runs again.
            _pages = GetComponentsInChildren<UIPage>(true);
        }

        public virtual void ShowPage<T>() where T : UIPage
        {
            ShowPage(GetPage<T>());
        }

        public virtual void ShowPage(UIPage page)
        {
            // A null page is ignored and the current page stays visible, so a page can block
            // navigation by returning null.
            if (page == null)
                return;

            HideAll();
            _currentPage = page;
            page.Show();

            UpdateView();
        }

        public T GetPage<T>() where T : UIPage
        {
            // OfType also matches subclasses; the result is null when no page of that type exists,
            // and ShowPage then ignores it.
            return _pages.OfType<T>().FirstOrDefault();
        }

        public void HideAll()
        {
            // Only active pages get Hide, so hide-time work such as saving input runs once per
            // switch.
            foreach (var page in _pages)
            {
                if (page.gameObject.activeSelf)
                {
                    page.Hide();
                }
            }
        }

        public UIPage GetCurrentPage()
        {
            return _currentPage;
        }

        [UsedImplicitly]
        internal bool CheckActive<T>() where T : UIPage
        {
            return GetPage<T>()?.gameObject.activeSelf ?? false;
        }

        public virtual void ShowStartPage()
        {
            ShowPage(startPage);
        }

        public void PreviousPage()
        {
            // The current page's ToPrevious runs first; a null previous page leaves that page on
            // screen.
            _currentPage.ToPrevious();
            ShowPage(_currentPage.GetPreviousPage());
        }

        public void NextPage()
        {
            if (_currentPage != null)
            {
                // ToNext runs on the page being left, before the switch; its next page is taken
                // first, as ToNext may show another page.
                var nextPage = _currentPage.GetNextPage();
                _currentPage.ToNext();
                ShowPage(nextPage);
            }

            DebugEx.Assert(_currentPage != null || !Singleton<Session>.CheckInstance(true), "_currentPage != null");
        }

        public void Refresh()
        {
            _currentPage.Refresh();
        }

        public virtual void UpdateView()
        {
            if (previousButton != null)
            {
                // Each button shows only when the page allows buttons and the matching neighbour
                // exists.
                previousButton.SetActive(_currentPage.IsButtons && _currentPage.GetPreviousPage() != null);
            }

            if (nextButton != null)
            {
                // && binds tighter than ||, so forceNextButton shows the button even when
                // IsButtons is false.
                nextButton.SetActive(_currentPage.IsButtons && _currentPage.GetNextPage() != null || _currentPage.forceNextButton);
            }

            if (refreshButton != null)
            {
                refreshButton.SetActive(_currentPage.IsButtons && _currentPage.isRefresh);
            }
        }

        public void HideButtons()
        {
            if (previousButton != null)
            {
                previousButton.SetActive(false);
            }

            if (nextButton != null)
            {
                nextButton.SetActive(false);
            }

            if (refreshButton != null)
            {
                refreshButton.SetActive(false);
            }
        }

        public void StopLoading()
        {
            _currentPage.StopLoading();
        }
    }
}
