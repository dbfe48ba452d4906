/*
 * Base page for a linked chain of setup pages, with previous and next references and virtual hooks
 * for subclasses. Refresh hides the page's CanvasGroup and turns on the SetupPages loading state.
 * LoadingDone undoes both, but only while this page is the one SetupPages reports as current. As a
 * result, a load that finishes after the user has moved on does not reveal a page that is no
 * longer shown.
 */
using MelraRa.UI;
using UnityEngine;

namespace MelraRa.Helpers
{
public class UIPage : MonoBehaviour
{
    public UIPage previousPage;
    public UIPage nextPage;

    [SerializeField] private CanvasGroup canvasGroup;

    public bool isRefresh;
    public bool forceNextButton;
    public bool IsButtons = true;

    public virtual void Show()
    {
        gameObject.SetActive(true);
    }

    public virtual void Hide()
    {
        gameObject.SetActive(false);
    }

    public virtual UIPage GetPreviousPage()
    {
        return previousPage;
    }

    public virtual UIPage GetNextPage()
    {
        return nextPage;
    }

    /// <summary>
    /// The base behaviour only runs OnBack, which is empty here.
    /// </summary>
    public virtual void ToPrevious()
    {
        OnBack();
    }

    public virtual void ToNext()
    {
    }

    public virtual void OnBack()
    {
    }

    public virtual void Refresh()
    {
        CanvasGroupRefresh(false);
        SetupPages.I?.SetLoading(true);
    }

    public void CanvasGroupRefresh(bool isActive)
    {
        // The CanvasGroup is looked up on first use; without one, refreshing does nothing.
        if (canvasGroup == null && !TryGetComponent(out canvasGroup))
        {
            return;
        }

        if (isActive)
        {
            canvasGroup.alpha = 1f;
            canvasGroup.interactable = true;
        }
        else
        {
            canvasGroup.alpha = 0f;
            // Alpha 0 plus non-interactable hides the page visually while its GameObject stays
            // active.
            canvasGroup.interactable = false;
        }
    }

    public virtual void StopLoading()
    {
        LoadingDone();
    }

    public virtual void LoadingDone()
    {
        if (SetupPages.I.GetCurrentPage() == this)
        {
            SetupPages.I.SetLoading(false);
            CanvasGroupRefresh(true);
        }
    }
}
}
