/*
 * Sets up a Cinemachine free-look rig for desktop input at Start, and lets the C key flip vertical
 * look inversion, saving the choice in PlayerPrefs. ReceterCam works like CameraManager's: on its
 * first call it turns both recentering modules off and flips _doRecenter for the next call.
 */
using UnityEngine;
using Cinemachine;

public class FreeLookCameraControl : MonoBehaviour
{
    public CinemachineFreeLook freeLook;

    [SerializeField] private bool _yInverse;
    [SerializeField] private float waitTime = 10f;
    [SerializeField] private float recenteringTime = 10f;

    bool _doRecenter = false;

    private void Start()
    {
        // On mobile input none of this runs: the rig keeps its own recentering settings and the
        // cursor is left as it is.
        if (!SimpleGameManager.I.isMobileInput)
        {
            freeLook.m_YAxisRecentering.m_WaitTime = waitTime;
            freeLook.m_YAxisRecentering.m_RecenteringTime = recenteringTime;

            freeLook.m_RecenterToTargetHeading.m_WaitTime = waitTime;
            freeLook.m_RecenterToTargetHeading.m_RecenteringTime = recenteringTime;

            ReceterCam();

            SimpleGameManager.SetCursorVisible(false);
            SimpleGameManager.SetCursorLock(CursorLockMode.Locked);
        }
    }

    private void Update()
    {
        if(Input.GetKeyDown(KeyCode.C))
        {
            Debug.Log("Центрирование камеры и инверсия");
            // Toggles from the field, not from the saved preference, so the first press inverts
            // relative to the inspector value.
            InverseOn = !_yInverse;
        }
    }

    void ReceterCam()
    {
        if (_doRecenter)
        {
            freeLook.m_RecenterToTargetHeading.RecenterNow();
            freeLook.m_YAxisRecentering.RecenterNow();

            freeLook.m_RecenterToTargetHeading.m_enabled = true;
            freeLook.m_YAxisRecentering.m_enabled = true;
        }
        else
        {
            freeLook.m_RecenterToTargetHeading.m_enabled = false;
            freeLook.m_YAxisRecentering.m_enabled = false;
        }
        _doRecenter = !_doRecenter;
    }
    public bool InverseOn
    {
        get
        {
            // With the default 1, inversion reads as on when nothing has been saved yet.
            return PlayerPrefs.GetInt("InverseOn", 1) == 1;
        }
        set
        {
            // Saves 1 or 0, then applies the value to the rig at once through UpdateInverse.
            PlayerPrefs.SetInt("InverseOn", value ? 1 : 0);
            UpdateInverse(value);
        }
    }
    private void UpdateInverse(bool flag)
    {
        _yInverse = flag;
        freeLook.m_YAxis.m_InvertInput = _yInverse;
    }
}
