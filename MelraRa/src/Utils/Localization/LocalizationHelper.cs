using UnityEngine;

namespace Utils.Localization
{
    /// <summary>
    /// Shows the text of its language key; UpdateView runs each time the object is enabled.
    /// </summary>
    public abstract class LocalizationHelper : MonoBehaviour
    {
        public string key;

        protected virtual void OnEnable()
        {
            UpdateView();
        }

        public abstract void UpdateView();
    }
}
