/*
 * Button target that forwards an AR load request to Session.
 */
using UnityEngine;

namespace UI
{
    class UIARPanel : MonoBehaviour
    {
        public void LoadAR()
        {
            Session.I.LoadAR();
        }
    }
}    
