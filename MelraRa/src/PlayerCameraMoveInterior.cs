/*
 * Keeps this object at cameraPosition's position every frame, leaving its rotation alone.
 */
using UnityEngine;

public class PlayerCameraMoveInterior : MonoBehaviour
{
    public Transform cameraPosition;

    private void Update()
    {
        transform.position = cameraPosition.position;
    }
}
