/*
 * Base page. Open activates the page, and its parent too if the parent is inactive; Close
 * deactivates only the page itself.
 */
using UnityEngine;

namespace TeacherPro
{
    public abstract class Page : MonoBehaviour
    {
        public virtual void Open()
        {
            if (!transform.parent.gameObject.activeSelf)
            {
                transform.parent.gameObject.SetActive(true);
            }
            gameObject.SetActive(true);
        }

        public virtual void Close()
        {
            gameObject.SetActive(false);
        }
    }
}
