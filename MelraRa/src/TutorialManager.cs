/*
 * For a guest on first launch, hides the settings button and hints and shows the tutorial after a
 * delay. On completion it restores the button and stores a FirstLaunch flag, so later launches
 * skip the tutorial.
 */
using System.Collections;
using UnityEngine;

public class TutorialManager : MonoBehaviour
{
    [SerializeField] float tutorialDelay = 1.5f;

    void Start()
    {
        if (Session.I.IsGuest && !PlayerPrefs.HasKey("FirstLaunch"))
        {
            UIPublicPanel.I.SetVisibleSettingsButton(false);
            UIPublicPanel.I.OnHintToggle(false);
            StartCoroutine(WaitAndShowTutorial());
            UITutorialPanel.TutorialCompleted += TutorialCompleted;
        }
    }

    private IEnumerator WaitAndShowTutorial()
    {
        yield return new WaitForSeconds(tutorialDelay);
        UIPrimeController.I.ShowTutorialPanel(true);
    }

    private void TutorialCompleted()
    {
        Debug.LogError("TutorialCompleted");
        UIPublicPanel.I.SetVisibleSettingsButton(true);
        UIPrimeController.I.ShowTutorialPanel(false);
        // Save writes the flag to disk at once rather than waiting for quit.
        PlayerPrefs.SetInt("FirstLaunch", 1);
        PlayerPrefs.Save();
    }
}
