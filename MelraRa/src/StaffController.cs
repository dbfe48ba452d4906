/*
 * Eases a staff onto one of two grips: GripTop or GripMiddle reparents it and sets a flag, and
 * Update pulls its local position and rotation toward the grip's origin. It can also hide the
 * staff's renderer and spawn fireworks at the staff's tip.
 */
using UnityEngine;

public class StaffController : MonoBehaviour
{
    public Transform staffObject;
    public Transform topGrip;
    public Transform middleGrip;
    public GameObject fireworks;
    public Transform staffTop;

    private bool top;
    private bool middle;
    private Renderer staffRenderer;

    private void Start()
    {
        // First Renderer on this object or its children; if none exists, SetVisibility does
        // nothing.
        staffRenderer = GetComponentInChildren<Renderer>();
    }

    private void Update()
    {
        // The top grip eases at rate 15 and wins over the middle one at rate 10; within 0.1 units
        // the pose snaps exactly and the flag clears.
        if (top)
        {
            staffObject.localPosition = Vector3.Lerp(staffObject.localPosition, Vector3.zero, Time.deltaTime * 15f);
            staffObject.localRotation = Quaternion.Slerp(staffObject.localRotation, Quaternion.identity, Time.deltaTime * 15f);

            if (staffObject.localPosition.magnitude < 0.1f)
            {
                top = false;
                staffObject.localPosition = Vector3.zero;
                staffObject.localRotation = Quaternion.identity;
            }
        }
        else if (middle)
        {
            staffObject.localPosition = Vector3.Lerp(staffObject.localPosition, Vector3.zero, Time.deltaTime * 10f);
            staffObject.localRotation = Quaternion.Slerp(staffObject.localRotation, Quaternion.identity, Time.deltaTime * 10f);

            if (staffObject.localPosition.magnitude < 0.1f)
            {
                middle = false;
                staffObject.localPosition = Vector3.zero;
                staffObject.localRotation = Quaternion.identity;
            }
        }
    }

    public void SetVisibility(bool showStaff)
    {
        if (staffRenderer)
            staffRenderer.enabled = showStaff;
    }

    public void FireworksExplosion()
    {
        Instantiate(fireworks, staffTop.position, transform.rotation);
    }

    public void GripTop()
    {
        top = true;
        staffObject.parent = topGrip;
    }

    public void GripMiddle()
    {
        middle = true;
        staffObject.parent = middleGrip;
    }
}
