/*
 * Unity component that declares only an empty public constructor and no other behavior.
 */
using UnityEngine;

namespace Api
{
    internal class ApiHandler : MonoBehaviour
    {
        public ApiHandler()
        {
        }
    }
}
