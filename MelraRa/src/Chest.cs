/*
 * A chest that reports its id and bead count when the player enters its trigger, then plays its
 * animation and destroys itself two seconds later.
 */
using System;
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

public class Chest : MonoBehaviour
{
    public string id;
    public int beads;
    public event Action<string, int> OnChestOpened;

    private void OnTriggerEnter(Collider other)
    {
        // The event is raised on every entry, so a player who re-enters before the chest is
        // destroyed raises it again.
        if (other.gameObject.tag == "Player")
        {
            OnChestOpened?.Invoke(id, beads);
        }
    }

    public void ShowAnimation()
    {
        GetComponent<Animator>().enabled = true;
        StartCoroutine(WaitAndDestroy());
    }

    private IEnumerator WaitAndDestroy()
    {
        yield return new WaitForSeconds(2);
        Destroy(gameObject);
    }
}
