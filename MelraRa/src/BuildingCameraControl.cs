/*
 * Orbits a camera around the current interior floor. Input is read only while enabled, and the
 * interior panel's open and close events toggle that. The target is replaced whenever FloorSwitch
 * announces a floor. Each frame HandleInput turns a one-finger drag, a two-finger pinch, or a
 * mouse drag and wheel into angle and zoom changes. The camera is then placed distanceFromTarget
 * away from the target, and the distance change takes effect on the next frame.
 */
using UnityEngine;

public class BuildingCameraControl : MonoBehaviour
{
    [SerializeField] private Transform target;
    private float distanceFromTarget = 10f;
    private float sensitivity = 1000f;
    private float zoomMultiplier = 3f;
    private float yaw = 0f;
    private float pitch = 0f;
    private float zoom = 0f;
    /// <summary>
    /// Starts false, so the camera stays still until EnableInput is called or the panel-closed
    /// event fires.
    /// </summary>
    private bool isInputActive = false;

    private void Start()
    {
        UIBuildingInteriorPanel.OnBuildingInteriorPanelOpen += DisableInput;
        UIBuildingInteriorPanel.OnBuildingInteriorPanelClosed += EnableInput;
        FloorSwitch.OnFloorSwitch += OnFloorSwitch;
    }
    
    private void OnDestroy()
    {
        UIBuildingInteriorPanel.OnBuildingInteriorPanelOpen -= DisableInput;
        UIBuildingInteriorPanel.OnBuildingInteriorPanelClosed -= EnableInput;
        FloorSwitch.OnFloorSwitch -= OnFloorSwitch;
    }

    private void DisableInput()
    {
        isInputActive = false;
    }

    public void EnableInput()
    {
        isInputActive = true;
    }

    private void Update()
    {
        if (isInputActive && target != null)
        {
            HandleInput();
            
            Quaternion rotation = Quaternion.Euler(yaw, pitch, 0);
            RotateCamera(rotation);
            ZoomCamera(zoom);
        }
    }

    private void OnFloorSwitch(GameObject interior)
    {
        target = interior.transform;
    }

    private void HandleInput()
    {
        Vector2 inputDelta = Vector2.zero;
        if (Input.touchCount == 1)
        {
            // Touch deltas are pixels, divided by 100 here; a single finger never zooms.
            inputDelta = Input.GetTouch(0).deltaPosition / 100;
            zoom = 0f;
            
        }
        else if (Input.touchCount >= 2)
        {
            Touch touch1 = Input.GetTouch(0);
            Touch touch2 = Input.GetTouch(1);
            
            Vector2 prevTouch1 = touch1.position - touch1.deltaPosition;
            Vector2 prevTouch2 = touch2.position - touch2.deltaPosition;
            
            float prevDistance = Vector2.Distance(prevTouch1, prevTouch2);
            float currDistance = Vector2.Distance(touch1.position, touch2.position);
            
            // Fingers moving from 200 to 210 px apart give zoom = (200 - 210) * 3 = -30, pulling
            // the camera in; ZoomCamera then clamps the distance.
            zoom = (prevDistance - currDistance) * zoomMultiplier;
        }
        else
        {
            if (Input.GetMouseButton(0))
            {
                inputDelta = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
            }
            // Scrolling up gives a positive axis value, so 0.1 becomes -0.3 and moves the camera
            // closer.
            zoom = -Input.GetAxisRaw("Mouse ScrollWheel") * zoomMultiplier;
        }

        // Vertical motion feeds the X Euler angle and horizontal motion the Y angle of
        // Quaternion.Euler(yaw, pitch, 0); neither is clamped.
        yaw -= inputDelta.y * sensitivity * Time.deltaTime; 
        pitch += inputDelta.x * sensitivity * Time.deltaTime;
    }

    private void RotateCamera(Quaternion rotation)
    {
        // The target is offset along the rotated backward axis, so the camera, given the same
        // rotation, faces the target.
        Vector3 direction = rotation * new Vector3(0, 0, -distanceFromTarget);
        transform.position = target.position + direction;
        transform.rotation = rotation;
    }

    private void ZoomCamera(float zoom)
    {
        distanceFromTarget += zoom;
        // Keeps the distance within 5..15 units; from the initial 10, a -30 zoom lands on 5.
        distanceFromTarget = Mathf.Clamp(distanceFromTarget, 5f, 15f);
    }
}
