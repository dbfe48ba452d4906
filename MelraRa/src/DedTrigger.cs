/*
 * Clicking this collider triggers SorobanAnimator's Hello, except while its queue plays or the
 * pointer is over UI.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;

public class DedTrigger : MonoBehaviour
{

    private void OnMouseDown()
    {
        if (SorobanAnimator.I.PlayingQueue ||
             EventSystem.current.IsPointerOverGameObject())
        {
            return;
        }
        SorobanAnimator.I.Hello(null);
    }
}
