/*
 * Briefly shows a hint on enable, only once per ResetShowing when showOnce is set, and hides it
 * after a delay.
 */
using System.Collections;
using UnityEngine;

public class UIHint : MonoBehaviour
{
    public RectTransform hint = null;
    public bool showOnce = true;

    public void ResetShowing()
    {
        needShow = true;
    }

    #region UnityEvents

    void OnEnable()
    {
        if (needShow)
        {
            ShowHint(2f);
        }
        if (showOnce)
        {
            needShow = false;
        }
    }

    #endregion

    public void ForceShow()
    {
        ShowHint(3f);
    }

    void ShowHint(float delay)
    {
        // The hint appears only when Session.ShowHints is on; the realtime wait still hides it
        // when Time.timeScale is 0.
        hint.gameObject.SetActive(Session.ShowHints);
        StartCoroutine(WaitAndHide(delay));
    }

    IEnumerator WaitAndHide(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        hint.gameObject.SetActive(false);
    }

    private bool needShow = true;
}
