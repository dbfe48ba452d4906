/*
 * Map screen that toggles the shared feedback panel and quits to the Soroban scene, hiding
 * GameSelection's panels once loading finishes.
 */
using Utils;
using UnityEngine;
using UnityEngine.SceneManagement;

public class UIMapPanel : MonoBehaviour
{
    UIFeedbackPanel feedbackPanel
    {
        get
        {
            return Singleton<UIPrimeController>.I.feedbackPanel;
        }
    }

    public void FeedbackPanelActive(bool isActive)
    {
        feedbackPanel.gameObject.SetActive(isActive);
        // Init runs whether the panel is being shown or hidden.
        feedbackPanel.Init();
    }

    public void OnQuit()
    {
        GameHelper.SceneLoad("Soroban", OnLoaded);
    }

    private void OnLoaded(AsyncOperation param = null)
    {
        Singleton<GameSelection>.I.HidePanels();
    }
}
