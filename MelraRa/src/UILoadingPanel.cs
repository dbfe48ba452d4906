/*
 * Switches between an animated indeterminate indicator and a progress bar, and can follow a web
 * request's download progress.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Utils;

public class UILoadingPanel : MonoBehaviour
{
    public Image progressBar;
    public GameObject animImage;

    #region UnityEvent
    private void OnEnable()
    {
        // Enabling and disabling both return to the indeterminate animation; only Refresh shows
        // the bar.
        UpdateMode(true);
    }


    #endregion


    #region PublicMethods
    public void Refresh(float val)
    {
        UpdateMode(false);
        progressBar.gameObject.SetActive(true);
        progressBar.fillAmount = val;
    }
    private void OnDisable()
    {        
        UpdateMode(true);
    }
    private void UpdateMode(bool indeterminate)
    {
        progressBar.gameObject.SetActive(!indeterminate);
        animImage.SetActive(indeterminate);
    }

    public void Progress(ref UnityWebRequest request, float startProgress = 0)
    {
        StartCoroutine(ProgressCrt(request, startProgress));
    }


    private IEnumerator ProgressCrt(UnityWebRequest request, float startProgress = 0)
    {
        while (!request.isDone)
        {
            // startProgress offsets the request's own progress; for example, 0.5 plus 0.3
            // downloaded gives 0.8.
            var progress = request.downloadProgress + startProgress;
            Refresh(progress);
            DebugEx.Log(request.downloadedBytes);
            yield return new WaitForEndOfFrame();
        }
        // Once the request is done, the bar is set to full whatever value was last reported.
        Refresh(1f);
    }
    #endregion
}
