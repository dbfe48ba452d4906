/*
 * Moves the interior player with Rigidbody forces. Update reads the SimpleInput axes and caps
 * horizontal speed. FixedUpdate pushes along the orientation's facing and follows the ground plane
 * on slopes. Init picks desktop or mobile controls from the platform and hands that choice to
 * PlayerInteriorCam. It also shows either the on-screen input or the desktop hint, locking the
 * cursor on desktop.
 */
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine;

public class PlayerMovementInterior : MonoBehaviour
{
    public bool mobileTest = false;
    public float moveSpeed;

    [SerializeField] private GameObject mobileInput;
    [SerializeField] private GameObject windowsHint;
    [SerializeField] private Button stopWolkButton;
    [SerializeField] private PlayerInteriorCam cam;
    [SerializeField] private Transform orientation;
    [SerializeField] private RaycastHit slopeHit;

    private float maxSlopeAngle = 80f;

    private float horizontalInput;
    private float verticalInput;

    Vector3 moveDirection;

    Rigidbody rb;

    bool mobile = false;

    private void Start()
    {
        rb = GetComponent<Rigidbody>();
        // Stops collisions from rotating the body; facing comes from orientation instead.
        rb.freezeRotation = true;
    }

    public void Init()
    {
        mobile = (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer);

        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            // In the Windows editor mobileTest replaces the platform check.
            mobile = mobileTest;
        }
        cam.MobileСontrol = mobile;
    
        if(!mobile)
        {
            mobileInput.SetActive(false);

            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;

            windowsHint.SetActive(true);
        }
        else
        {
            mobileInput.SetActive(true);
            windowsHint.SetActive(false);
        }
    }

    private void Update()
    {
        MyInput();
        SpeedControl();
    }

    private void FixedUpdate()
    {
        MovePlayer();
    }

    private void MyInput()
    {
        horizontalInput = SimpleInput.GetAxis("Horizontal");
        verticalInput = SimpleInput.GetAxis("Vertical");

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!mobile) 
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
            // Escape frees the cursor on desktop, then acts as a press of the stop-walk button.
            stopWolkButton.onClick.Invoke();
        }
    }

    private void MovePlayer()
    {
        moveDirection = orientation.forward * verticalInput + orientation.right * horizontalInput;

        if (OnSlope())
        {
            // On a slope the push follows the surface at twice the flat multiplier, and while the
            // body moves upward an extra downward force presses it toward the slope.
            rb.AddForce(GetSlopeMoveDirection() * moveSpeed * 20f, ForceMode.Force);
            if (rb.velocity.y > 0)
                rb.AddForce(Vector3.down * 30f, ForceMode.Force);
        }
        else
        {
            rb.AddForce(moveDirection.normalized * moveSpeed * 10f, ForceMode.Force);
        }

        // Gravity is off on slopes so the body does not slide down while idle; OnSlope casts a
        // second ray here.
        rb.useGravity = !OnSlope();
    }

    private void SpeedControl()
    {
        Vector3 flatVel = new Vector3(rb.velocity.x, 0f, rb.velocity.z);

        // Only X and Z are limited: a flat velocity of (6, 0, 8) has magnitude 10, so with
        // moveSpeed 5 it becomes (3, y, 4) and the vertical part is kept.
        if (flatVel.magnitude > moveSpeed)
        {
            Vector3 limitedVel = flatVel.normalized * moveSpeed;
            rb.velocity = new Vector3(limitedVel.x, rb.velocity.y, limitedVel.z);
        }
    }

    private bool OnSlope()
    {
        // Casts 5 units down from 0.3 units ahead in the move direction, so the surface about to
        // be entered is tested; the hit is stored in slopeHit for GetSlopeMoveDirection.
        if (Physics.Raycast(transform.position + (moveDirection.normalized * 0.3f), Vector3.down, out slopeHit, 5f))
        {
            float angle = Vector3.Angle(Vector3.up, slopeHit.normal);
            // Exactly flat ground (0 degrees) and surfaces at 80 degrees or steeper do not count
            // as slopes.
            return angle < maxSlopeAngle && angle != 0;
        }

        return false;
    }

    private Vector3 GetSlopeMoveDirection()
    {
        // Uses the normal stored in slopeHit, so it is only meaningful right after an OnSlope call
        // that hit.
        return Vector3.ProjectOnPlane(moveDirection, slopeHit.normal).normalized;
    }
}
