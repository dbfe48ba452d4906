/*
 * Each frame fades the timer image toward a colour chosen by the filler's fill amount.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimerColorChanger : MonoBehaviour
{
    [SerializeField] Image timerFiller;
    [SerializeField] Image timerImage;
    [SerializeField] Color highTimeColor;
    [SerializeField] Color mediumTimeColor;
    [SerializeField] Color lowTimeColor;
    Color targetColor;
    private void Update()
    {
        if (timerImage == null || timerFiller == null) return;
        
        // Below 0.3 picks low, below 0.7 medium, otherwise high; e.g. 0.5 picks medium.
        if (timerFiller.fillAmount < 0.3)
        {
            targetColor = lowTimeColor;
        }
        else if (timerFiller.fillAmount < 0.7)
        {
            targetColor = mediumTimeColor;
        }
        else
        {
            targetColor = highTimeColor;
        }
        // Lerping by deltaTime covers that fraction of the gap per frame, so colours blend
        // gradually.
        timerImage.color = Color.Lerp(timerImage.color, targetColor, Time.deltaTime);
        
    }
}
