/*
 * Casts a ray from the camera through a screen point and loads the default school mode when the
 * hit object is named SchoolSign.
 */
using UnityEngine;

public class SchoolSignClickRaycaster : MonoBehaviour
{
    [SerializeField] private Camera cam;

    private void Update()
    {
    }

    private void RaycastAt(Vector2 screenPosition)
    {
        Ray ray = cam.ScreenPointToRay(screenPosition);
        if (Physics.Raycast(ray, out RaycastHit hit))
        {
            if (hit.collider.gameObject.name == "SchoolSign")
            {
                Session.I.LoadSchool(School.Mode.Default);
            }
        }
    }
}
