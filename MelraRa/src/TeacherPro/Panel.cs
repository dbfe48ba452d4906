/*
 * Base panel: Open and Close just activate or deactivate the GameObject, and overrides add work
 * around that.
 */
using UnityEngine;

namespace TeacherPro
{
    public class Panel : MonoBehaviour
    {
        public virtual void Open()
        {
            gameObject.SetActive(true);
        }

        public virtual void Close()
        {
            gameObject.SetActive(false);
        }
    }
}
