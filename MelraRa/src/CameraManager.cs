/*
 * Sets up a Cinemachine free-look rig once the game manager has started, eases the camera object
 * toward a pose given by ToPosition, and switches its Light. Static properties hold player
 * settings that every instance shares: axis inversion, the frame-rate cap and the quality level.
 * Setting FpsMax applies the frame policy at once. Setting QualityIndex switches the quality level
 * and then reapplies FpsMax. The inversion flags take effect only when ChangeInverse is called.
 */
using UnityEngine;
using Cinemachine;

public class CameraManager : Singleton<CameraManager>
{
    public CinemachineFreeLook freeLook;
    /// <summary>
    /// Scales the per-frame interpolation factor in Update; at 1 and 60 fps the camera covers about
    /// 1/60 of the remaining gap each frame.
    /// </summary>
    public float placingSpeed = 1f;

    /// <summary>
    /// Seconds without input before free-look recentering starts, and how long recentering takes;
    /// both are applied only on non-mobile input.
    /// </summary>
    [SerializeField] float waitTime = 10f;
    [SerializeField] float recenteringTime = 10f;

    Vector3 _cameraPosition;
    Quaternion _cameraRotation;

    Light _lightObj;
    bool _moving = false;

    /// <summary>
    /// Flips on every ReceterCam call, so it always says what the next call will do.
    /// </summary>
    bool _doRecenter = false;


    private static bool _yInverse = false;
    private static bool _xInverse = false;

    /// <summary>
    /// Null means no choice has been made yet; ChangeFPS then turns vSync on.
    /// </summary>
    private static string _fpsMax = null;

    private static int _qualityIndex = 0;

    /// <summary>
    /// Choices that ChangeFPS understands for FpsMax; the numeric entries are parsed with
    /// int.Parse.
    /// </summary>
    public static string[] frameCount = new string[]{"off", "30", "60", "auto"};
   /// <summary>
   /// Only stores the flag; ChangeInverse must run to push it to the rig.
   /// </summary>
   public static bool InverseOnY
    {
        get
        {
            return _yInverse;
        }
        set
        {
            _yInverse = value;
        }
    }
    public static bool InverseOnX
    {
        get
        {
            return _xInverse;
        }
        set
        {
            _xInverse = value;
        }
    }
    public static string FpsMax
    {
        get
        {
            return _fpsMax;
        }
        set
        {
            _fpsMax = value;
            ChangeFPS();
        }
    }
    public static int QualityIndex
    {
        get
        {
            return _qualityIndex;
        }
        set
        {
            _qualityIndex = value;
            ChangeQuality(_qualityIndex);
        }
    }


    void Awake()
    {
        _lightObj = GetComponent<Light>();
        // Configuration waits for this callback, so CheckSettings runs after the game manager's
        // start and can read SimpleGameManager.I.isMobileInput.
        SimpleGameManager.callBackAfterGameManagerStart += CheckSettings;
    }
    void CheckSettings()
    {
        // On desktop _doRecenter is still false at the first call, so ReceterCam turns both
        // recentering modules off and sets the flag; the cursor is hidden and locked for mouse
        // look.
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
        else
        {
            // On mobile the flag is forced true, so ReceterCam snaps the rig back to the target
            // heading and enables automatic recentering.
            _doRecenter = true;
            ReceterCam();
        }
    }


    void Update()
    {
        if (!_moving)
        {
            return;
        }
        // Lerp with a small factor moves a fixed share of the remaining gap, so the motion slows
        // as it nears the target.
        transform.position = Vector3.Lerp(transform.position, _cameraPosition, placingSpeed * Time.deltaTime);
        transform.rotation = Quaternion.Slerp(transform.rotation, _cameraRotation, placingSpeed * Time.deltaTime);
        // Unity's Vector3 == compares with a small tolerance, so movement stops once the position
        // is close enough; rotation is not checked and stops with it.
        if (transform.position == _cameraPosition)
        {
            _moving = false;
        }
    }

    public void SetLightActive(bool flag)
    {
        _lightObj.enabled = flag;
    }

    //Перемещаем камеру на позицию по окончании урока
    public void ToPosition(Vector3 target, Vector3 rotation)
    {
        _lightObj.enabled = true;
        _cameraPosition = target;
        // Turns the given Euler angles half a turn about Y, e.g. (10, 30, 0) becomes (10, -150,
        // 0).
        rotation += Vector3.up * -180;
        _cameraRotation = Quaternion.Euler(rotation);
        _moving = true;
    }


    //Изменение крутящих моментов. Когда камера перевернута, моменты становятся наоборот. Поэтому нужно делать разворот
    public void ChangeInverse()
    {
        freeLook.m_XAxis.m_InvertInput = _xInverse;
        freeLook.m_YAxis.m_InvertInput = _yInverse;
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
        // Flipping here makes the next call do the opposite, so two calls from the same state
        // switch recentering off and then on.
        _doRecenter = !_doRecenter;
    }

    public static void ChangeFPS()
    {
        if (_fpsMax == "off")
        {
            // -1 lets the platform default rate apply; vSync must be 0, because Unity ignores
            // targetFrameRate while vSync is on.
            Application.targetFrameRate = -1;
            QualitySettings.vSyncCount = 0;
            return;
        }
        else if (_fpsMax == "auto")
        {
            // vSync 1 locks to the display refresh; targetFrameRate keeps its last value but has
            // no effect while vSync is on.
            QualitySettings.vSyncCount = 1;
            return;
        }
        else if (_fpsMax != null)
        {
            // For example, "60" gives 60 fps; a non-numeric string makes int.Parse throw
            // FormatException.
            Application.targetFrameRate = int.Parse(_fpsMax);
            QualitySettings.vSyncCount = 0;
            return;
        }
        else
        {
            QualitySettings.vSyncCount = 1;
        }
    }

    public static void ChangeQuality(int qualityIndex)
    {
        // Quality levels carry their own vSyncCount, so the frame setting is saved and reassigned
        // through FpsMax, which runs ChangeFPS again after the switch.
        string tempFpsMax = FpsMax;
        QualitySettings.SetQualityLevel(qualityIndex, true);
        FpsMax = tempFpsMax;
    }
}
