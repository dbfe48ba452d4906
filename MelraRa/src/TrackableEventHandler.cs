/*
 * Component that only holds a reference to an animations object.
 */
using UnityEngine;

public class TrackableEventHandler : MonoBehaviour
{
    [SerializeField] public GameObject animations;

}
