/*
 * First-person look for the interior player. Horizontal input from the mouse or the look joystick
 * adds to yaw. Vertical input adds to pitch, clamped to ±90 degrees so the view cannot flip over.
 * The camera gets both angles, while orientation gets yaw only, so movement built from orientation
 * stays level.
 */
using SimpleInputNamespace;
using UnityEngine;

public class PlayerInteriorCam : MonoBehaviour
{
    public float sensX;
    public float sensY;

    public Transform orientation;
    
    private float xRotation;
    private float yRotation;

    public bool MobileСontrol { get; set; }
    public Joystick lookJoystick;

    float mouseX;
    float mouseY;

    void Update()
    {
        if(MobileСontrol)
        {
            mouseX = lookJoystick.xAxis.value * Time.deltaTime * sensX;
            mouseY = lookJoystick.yAxis.value * Time.deltaTime * sensY;
        }
        else
        {
            mouseX = Input.GetAxisRaw("Mouse X") * Time.deltaTime * sensX;
            mouseY = Input.GetAxisRaw("Mouse Y") * Time.deltaTime * sensY;
        }

        yRotation += mouseX;

        xRotation -= mouseY;
        xRotation = Mathf.Clamp(xRotation, -90f, 90f);

        transform.rotation = Quaternion.Euler(xRotation, yRotation, 0);
        orientation.rotation = Quaternion.Euler(0, yRotation, 0);
    }
}
