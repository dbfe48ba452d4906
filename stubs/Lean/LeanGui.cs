// Stands in for Lean GUI (Lean.Gui): LeanButton, LeanToggle and LeanWindow keep their state and raise their events; their transitions show nothing.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Lean.Gui
{
    public class LeanButton : Selectable
    {
        public UnityEvent OnClick { get; } = new UnityEvent();
    }

    public class LeanToggle : MonoBehaviour
    {
        [SerializeField] bool on;

        public bool On
        {
            get => on;
            set
            {
                if (value) TurnOn();
                else TurnOff();
            }
        }

        public UnityEvent OnOn { get; } = new UnityEvent();
        public UnityEvent OnOff { get; } = new UnityEvent();

        public void TurnOn()
        {
            if (on) return;
            on = true;
            OnOn.Invoke();
        }

        public void TurnOff()
        {
            if (!on) return;
            on = false;
            OnOff.Invoke();
        }
    }

    public class LeanWindow : LeanToggle { }
}
