/*
 * Shows either a single number or a speed-and-score line in a label, and shows an icon only for
 * simulator results.
 */
using UnityEngine;
using TMPro;

public class ItemView : MonoBehaviour
{
    public TMP_Text label;
    public GameObject simulatorIcon;

    public void UpdateView(int number)
    {
        label.text = number.ToString();
    }

    internal void UpdateView(float speed, float rightAnswers, float allAnswers, bool simulator = false)
    {
        // For example, speed 2.5 with 8 of 10 right shows 2.5, the localized seconds word, then "-
        // 8/10". A speed of 0 or less shows just "8/10".
        if (speed > 0)
        {
            label.text = string.Format("{0} {1} - {2}/{3}",
                speed, Session.GetLanguageString(Localize.key_Seconds, Localize.value_Seconds),
                rightAnswers, allAnswers);
        }
        else
        {
            label.text = string.Format("{0}/{1}", rightAnswers, allAnswers);
        }
        simulatorIcon.SetActive(simulator);
    }
}
