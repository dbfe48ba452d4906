/*
 * Singleton panel shown while the connection is lost. StartTimer marks the offline state, shows
 * the no-connection popup once per shown period and restarts a progress bar that Update fills over
 * the given timeout. Disabling the panel resets the popup flag and shows the connection-stable
 * popup if an offline state was marked.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIOfflinePanel : Singleton<UIOfflinePanel>
{
    public Button exitBtn;
    public Image progressBar;
    public UIDiagInternet diagInternet;

    private float _timeout;
    private float timer;
    private bool isOffline;
    private bool showPopup;

    public void Init(bool isActive)
    {
        exitBtn.gameObject.SetActive(false);
        if (isActive)
        {
            diagInternet.StartDiagnostic();
        }
    }

    public void ShowExitButton()
    {
        exitBtn.gameObject.SetActive(true);
    }

    public void OnExit()
    {
        Singleton<Session>.I.Quit();
    }

    public void Refresh(float val)
    {
        progressBar.gameObject.SetActive(true);
        progressBar.fillAmount = val;
    }

    private void OnDisable()
    {
        showPopup = false;
        progressBar.gameObject.SetActive(false);
        if(isOffline)
        {
            isOffline = false;
            Singleton<PopupController>.I.Show(Session.GetLanguageString("connection_stable"), 1.5f);
        }
    }

    internal void StartTimer(float timeout)
    {
        isOffline = true;
        if(!showPopup)
        {
            showPopup = true;
            Singleton<PopupController>.I.Show(Session.GetLanguageString("no_connection"), 1.5f);
        }

        progressBar.gameObject.SetActive(true);
        _timeout = timeout;
        timer = 0;
        Refresh(0);
    }

    void Update()
    {
        // timer is the elapsed share of the timeout and Lerp clamps it, so with a 10 second
        // timeout the bar is half full after 5 seconds and stays full after 10.
        timer += Time.deltaTime / _timeout;
        progressBar.fillAmount = Mathf.Lerp(0, 1, timer);
    }

    public void ChangePingText(string str)
    {
        diagInternet.ChangePingText(str);
    }


    public void GoOfflinePanel(bool isActive)
    {
        // A request to show an already visible panel is ignored, so the diagnostic is not
        // restarted; hiding always runs Init, which hides the exit button.
        if(isActive && gameObject.activeSelf)
        {
            return;
        }
        gameObject.SetActive(isActive);
        Init(isActive);
    }
}
