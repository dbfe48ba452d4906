/*
 * Walks the player through a sequence of tutorial panels, showing one at a time. Continue moves
 * forward and is also hooked to GameSelectionItem.clickedCallback, so game clicks advance the
 * tutorial; Return moves back. While the try-again panel is open, either call only closes it.
 * Moving past the last panel hides it, unhooks the click callback, clears tutorialShown and raises
 * the static TutorialCompleted event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UITutorialPanel : MonoBehaviour
{
    public static Action TutorialCompleted;
    public bool tutorialShown = false;

    [SerializeField]
    private GameObject[] tutorialPanels;
    [SerializeField]
    private GameObject tryAgainPanel;

    private int currentPanelIndex = 0;

    private void Start()
    {
        tutorialPanels[0].SetActive(true);
        tutorialShown = true;

        GameSelectionItem.clickedCallback += Continue;
    }

    public void Continue()
    {
        // With four panels, a Continue at indices 0 to 2 advances, while a Continue at index 3
        // ends the tutorial.
        if (currentPanelIndex < tutorialPanels.Length - 1 && !tryAgainPanel.activeSelf)
        {
            tutorialPanels[currentPanelIndex].SetActive(false);

            ++currentPanelIndex;

            if (currentPanelIndex < tutorialPanels.Length)
            {
                tutorialPanels[currentPanelIndex].SetActive(true);

                Singleton<UIPublicPanel>.I.SetVisibleSettingsButton(false);
            }

            if (currentPanelIndex == 2)
            {
                // Reaching index 2 schedules one more Continue after 5 seconds of scaled time, so
                // that panel advances without a click.
                StartCoroutine(WaitAndContinue(5));
            }
        }
        else
        {
            if (tryAgainPanel.activeSelf)
            {
                tryAgainPanel.SetActive(false);
                return;
            }

            tutorialPanels[currentPanelIndex].SetActive(false);

            GameSelectionItem.clickedCallback -= Continue;
            tutorialShown = false;

            TutorialCompleted?.Invoke();
        }
    }

    public void Return()
    {
        if (currentPanelIndex > 0 && !tryAgainPanel.activeSelf)
        {
            tutorialPanels[currentPanelIndex].SetActive(false);

            --currentPanelIndex;

            if (currentPanelIndex >= 0)
            {
                tutorialPanels[currentPanelIndex].SetActive(true);

                Singleton<UIPublicPanel>.I.SetVisibleSettingsButton(false);
            }
        }
        else
        {
            tryAgainPanel.SetActive(false);
        }
    }

    private IEnumerator WaitAndContinue(float time)
    {
        yield return new WaitForSeconds(time);
        Continue();
    }

    public void TryAgain()
    {
        tryAgainPanel.SetActive(true);
    }
}
