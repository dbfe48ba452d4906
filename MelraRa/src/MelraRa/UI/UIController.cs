/*
 * Moves the shared background object under another parent and back. The first move records the
 * original parent so RevertUIParent can restore it.
 */
using UnityEngine;

namespace MelraRa.UI
{
    public class UIController : Singleton<UIController>
    {
        public GameObject BG;
        public Transform setupParent;

        public void SetUIParent(RectTransform parent, int index)
        {
            // Recorded only once, so a later move does not overwrite the original parent; a parent
            // set in the inspector is kept.
            if (setupParent == null)
            {
                setupParent = BG.transform.parent;
            }
            parent.gameObject.SetActive(true);
            BG.transform.SetParent(parent);
            BG.transform.SetSiblingIndex(index);
            // SetParent keeps world scale by default, which can change the local scale; it is set
            // back to 1 here.
            BG.transform.localScale = Vector3.one;
        }

        public void RevertUIParent()
        {
            BG.transform.SetParent(setupParent);
        }
    }
}
