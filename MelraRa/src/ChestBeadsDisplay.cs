/*
 * Shows a "+N" bead text and hides it once displayDuration seconds have passed since the most
 * recent call.
 */
using System.Collections;
using NaughtyAttributes;
using TMPro;
using UnityEngine;

public class ChestBeadsDisplay : Singleton<ChestBeadsDisplay>
{
    [SerializeField] private TMP_Text chestBeadsText;
    [SerializeField] private float displayDuration = 2f;

    private Coroutine hideTextCoroutine;

    public void ShowChestBeads(string beads)
    {
        chestBeadsText.text = $"+{beads}";
        chestBeadsText.gameObject.SetActive(true);

        // Stopping the older hide timer means repeated calls keep the text visible for the full
        // duration after the latest one.
        if (hideTextCoroutine != null)
        {
            StopCoroutine(hideTextCoroutine);
        }

        hideTextCoroutine = StartCoroutine(HideTextAfterDelay());
    }

    private IEnumerator HideTextAfterDelay()
    {
        yield return new WaitForSeconds(displayDuration);

        chestBeadsText.gameObject.SetActive(false);
    }
}
