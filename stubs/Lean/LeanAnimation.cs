// Stands in for Lean Transition's LeanAnimation (Lean.Transition.Extras): its transitions are animation and show nothing.
using UnityEngine;

namespace Lean.Transition.Extras
{
    public class LeanAnimation : MonoBehaviour
    {
        public void BeginTransitions() { }
    }
}
