/*
 * Toggles pause by setting the time scale to 0 or 1, calling the lesson audio's Pause and showing
 * or hiding the panel.
 */
using UnityEngine;
using Utils;

public class UIPause : MonoBehaviour
{
    public bool isPaused;
    public GameObject pausePanel;

    public void Pause()
    {
        // While LessonsController is in its inState mode, the call does nothing and isPaused keeps
        // its value.
        if (!LessonsController.I.inState)
        {
            isPaused = !isPaused;
            if (isPaused)
            {
                Time.timeScale = 0;
                LessonsController.I.controlAudio.Pause();
                pausePanel.SetActive(true);
            }
            else
            { 
                Time.timeScale = 1;
                LessonsController.I.controlAudio.Pause();
                pausePanel.SetActive(false);
            }
        }
    }
}
