/*
 * Aims a Cinemachine dialog camera at a dialog canvas and turns the canvas's parent when an
 * obstacle hides it. FocusOn enables the camera and resets the parent's rotation. Two seconds
 * later it casts rays from the camera to the canvas centre and side edges. If any ray is blocked,
 * rays through the screen's left and right edges choose a turn direction. Update then turns the
 * parent toward -100° or +100° about Y until it gets there or the canvas is visible, and FocusOff
 * disables the camera and stops the turn.
 */
using Cinemachine;
using UnityEngine;

public class DialogCameraManager : MonoBehaviour
{
    [SerializeField] private CinemachineVirtualCamera dialogCam;
    [SerializeField] private LayerMask obstacleMask;
    private Transform dialogCanvas;
    /// <summary>
    /// Holds the last blocker found by CheckVisibility; FindVisibleAngle compares the screen-edge
    /// hits with it.
    /// </summary>
    private Transform obstacle;
    private Camera cam;

    private bool leftSide;
    private bool rightSide;
    private bool shouldRotate;
    Quaternion targetRotation;

    void Start()
    {
        cam = Camera.main;
    }

    public void FocusOn(Transform target)
    {
        dialogCam.enabled = true;
        dialogCam.Follow = target;
        dialogCam.LookAt = target;
        dialogCanvas = target;

        dialogCanvas.parent.localRotation = Quaternion.Euler(0f, 0f, 0f);
        Invoke("GetAroundObstacle", 2f);
    }

    public void FocusOff()
    {
        dialogCam.Follow = null;
        dialogCam.LookAt = null;
        dialogCam.enabled = false;
        shouldRotate = false;
    }

    private void GetAroundObstacle()
    {
        if (!IsCanvasVisible())
        {
            FindVisibleAngle();
        }
    }

    private bool IsCanvasVisible()
    {
        RectTransform rt = dialogCanvas.GetComponent<RectTransform>();
        Vector3[] corners = new Vector3[4];
        rt.GetWorldCorners(corners);

        Vector3 center = dialogCanvas.position;
        // GetWorldCorners returns bottom-left, top-left, top-right, bottom-right, so these
        // midpoints are the middles of the left and right edges.
        Vector3 left = (corners[0] + corners[1]) * 0.5f;
        Vector3 right = (corners[2] + corners[3]) * 0.5f;

        return CheckVisibility(center) && CheckVisibility(left) && CheckVisibility(right);
    }

    private bool CheckVisibility(Vector3 point)
    {

        Vector3 dir = point - dialogCam.transform.position;
        // The ray stops at the point's distance and only tests obstacleMask layers, so objects
        // behind the canvas never count.
        if (Physics.Raycast(dialogCam.transform.position, dir, out RaycastHit hit, dir.magnitude, obstacleMask))
        {
            if (hit.transform != dialogCanvas && !hit.transform.IsChildOf(dialogCanvas))
            {
                obstacle = hit.transform;
                return false;
            }
        }

        return true;
    }

    private void FindVisibleAngle()
    {
        leftSide = false;
        rightSide = false;

        // Check for left side
        if (Physics.Raycast(cam.ViewportPointToRay(new Vector3(0f, 0.5f, 0f)), out RaycastHit hitLeft, float.PositiveInfinity) && hitLeft.transform == obstacle)
        {
            leftSide = true;
        }

        // The right edge is tested only when the left one missed, so both flags are never true
        // together.
        if (!leftSide && Physics.Raycast(cam.ViewportPointToRay(new Vector3(1f, 0.5f, 0f)), out RaycastHit hitRight, float.PositiveInfinity) && hitRight.transform == obstacle)
        {
            rightSide = true;
        }

        shouldRotate = true;

        if (leftSide && !rightSide)
        {
            targetRotation = Quaternion.Euler(0f, -100f, 0f);
        }
        else if (rightSide && !leftSide)
        {
            targetRotation = Quaternion.Euler(0f, 100f, 0f);
        }
        else if (!leftSide && !rightSide)
        {
            // With neither edge hitting the obstacle, the turn direction is chosen at random.
            targetRotation = Quaternion.Euler(0f, Random.Range(0, 2) == 0 ? -100 : 100, 0f);
        }
    }

    void Update()
    {
        if (shouldRotate)
        {
            // Turns 40° per second, so going from 0° to 100° takes 2.5 s.
            dialogCanvas.parent.localRotation = Quaternion.RotateTowards(dialogCanvas.parent.localRotation, targetRotation, 40 * Time.deltaTime);
            if (dialogCanvas.parent.localRotation == targetRotation || IsCanvasVisible())
            {
                shouldRotate = false;
            }
        }
    }
}
