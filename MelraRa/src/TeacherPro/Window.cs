using Lean.Gui;
using UnityEngine;

namespace TeacherPro
{
    /// <summary>
    /// Base of the app's windows: the LeanWindow holds the open state and the GameObject follows it,
    /// so a closed window is inactive.
    /// </summary>
    public abstract class Window : MonoBehaviour
    {
        public LeanWindow leanWind;

        public virtual void Init()
        {
            leanWind.OnOff.AddListener(() => gameObject.SetActive(false));
            gameObject.SetActive(leanWind.On);
        }

        public virtual void Open()
        {
            gameObject.SetActive(true);
            leanWind.TurnOn();
        }

        public virtual void Close()
        {
            leanWind.TurnOff();
            gameObject.SetActive(false);
        }
    }
}
