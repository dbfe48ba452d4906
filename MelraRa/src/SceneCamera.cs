/*
 * Moves the scene camera between named places. Each place is resolved through CameraPlaces to a
 * Transform chosen by the screen's aspect ratio. SetCameraPlace stores a target that Update
 * approaches every frame and calls the callback on arrival, while SetSmoothCameraPlace plays a
 * DOTween sequence instead. The moving and smoothMoving flags keep the two apart and together form
 * IsMoving. OnEnable publishes the instance and its Camera through static properties.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Скрипт камеры сцены.
/// </summary>
public class SceneCamera : MonoBehaviour
{
    [SerializeField] private CameraPlaces[] cameraPlaces;
    [SerializeField] private float placingSpeed = 1;
    [SerializeField] private float rotationSpeed = 1;

    private bool moving;
    private bool smoothMoving;
    /// <summary>
    /// Holds one pending callback; each placement call overwrites it, so only the latest caller is
    /// notified.
    /// </summary>
    private Action callback;

    private Vector3 cameraPosition;
    private Quaternion cameraRotation;

    /// <summary>
    /// Keeps its default value unless OnEnable finds a narrow screen, and it picks the variant in
    /// GetByRatio.
    /// </summary>
    private ScreenFormat ratio;

    /// <summary>
    /// Ссылка на экземпляр класса SceneCamera.
    /// </summary>
    public static SceneCamera Instance { get; private set; }

    /// <summary>
    /// Changes only through the SceneCameraPlace overload of SetCameraPlace, and only when a place
    /// is found.
    /// </summary>
    public SceneCameraPlace CurrentCameraPlace { get; private set; }

    public static Camera MainCamera { get; private set; }

    public bool IsMoving => moving || smoothMoving;

    /// <summary>
    /// Метод установки места камеры. После того, когда камера достигнет указанной позиции и поворота callback-метод будет запущен.
    /// </summary>
    /// <param name="place">Число из SceneCameraPlace, указывающее на место камеры.</param>
    /// <param name="callback">Ссылка на метод, запускаемый при достижении камерой места.</param>
    public void SetCameraPlace(SceneCameraPlace place, Action callback = null, CameraSpeed cameraSpeed = CameraSpeed.Normal)
    {
        this.callback = callback;
        // An index past the end of cameraPlaces falls back to entry 0.
        var index = (int)place;
        if (index >= cameraPlaces.Length)
            index = 0;

        var currentPlace = cameraPlaces[index].GetByRatio(ratio);
        // When no place is found the camera stays put, but the callback has already been replaced.
        if (currentPlace == null) return;

        cameraPosition = currentPlace.Place.position;
        cameraRotation = currentPlace.Place.rotation;
        moving = true;
        CurrentCameraPlace = place;
        // The chosen speed stays in effect for later moves, including the Transform overload,
        // which sets none.
        SetCameraSpeed(cameraSpeed);
    }

    /// <summary>
    /// Метод установки скорости камеры.
    /// </summary>
    /// <param name="cameraSpeed">Скоростной режим, в котором будет двигаться камера.</param>
    private void SetCameraSpeed(CameraSpeed cameraSpeed)
    {
        switch (cameraSpeed)
        {
            case CameraSpeed.Slow:
                placingSpeed = 0.5f;
                rotationSpeed = 0.5f;
                break;
            case CameraSpeed.Normal:
                placingSpeed = 2.5f;
                rotationSpeed = 2.5f;
                break;
            case CameraSpeed.Fast:
                placingSpeed = 3f;
                rotationSpeed = 3f;
                break;
        }
    }

    /// <summary>
    /// Uses whatever speeds were set last and leaves CurrentCameraPlace unchanged.
    /// </summary>
    internal void SetCameraPlace(Transform target, Action callback = null)
    {
        cameraPosition = target.position;
        cameraRotation = target.rotation;
        moving = true;
        this.callback = callback;
    }
    
    public void SetSmoothCameraPlace(SceneCameraPlace place, Action callback = null, bool moveFirst = true)
    {
        this.callback = callback;
        var index = (int)place;
        if (index >= cameraPlaces.Length)
            index = 0;

        var currentPlace = cameraPlaces[index].GetByRatio(ratio);
        if (currentPlace == null) return;

        SetSmoothCameraPlace(currentPlace.Place, callback, moveFirst);
    }

    public void SetSmoothCameraPlace(Transform target, Action callback = null, bool moveFirst = true)
    {
        smoothMoving = true;
        // Clearing moving stops Update from fighting the tween over the transform.
        moving = false;

        // Finishes every running tween with its callbacks, so the new sequence starts from a
        // settled pose.
        DOTween.CompleteAll(true);
        
        if (moveFirst)
        {
            // The move runs from 0 to 1 s and the rotation from 0.3 to 1.3 s, so the sequence
            // lasts 1.3 s.
            DOTween.Sequence().Append(transform.DOMove(target.position, 1))
                .Insert(0.3f, transform.DORotateQuaternion(target.rotation, 1))
                .SetEase(Ease.InSine).Play().OnComplete(() =>
                {
                    callback?.Invoke();
                    smoothMoving = false;
                });
        }
        else
        {
            // Rotation takes 0.5 s and the move 1 s, both starting at 0, so the sequence ends
            // after 1 s.
            DOTween.Sequence().Append(transform.DORotateQuaternion(target.rotation, 0.5f))
                .Insert(0, transform.DOMove(target.position, 1))
                .SetEase(Ease.InSine).Play().OnComplete(() =>
            {
                callback?.Invoke();
                smoothMoving = false;
            });
        }
    }

    void OnEnable()
    {
        Instance = this;
        MainCamera = GetComponent<Camera>();

        // An aspect ratio below 1.4 counts as square: 1024 by 768 gives 1.33 and picks Square,
        // while 1920 by 1080 gives 1.78 and keeps the default.
        if ((float)Screen.width / Screen.height < 1.4f)
        {
			ratio = ScreenFormat.Square;
        }
    }

    void OnDisable()
    {
        MainCamera = null;
    }

    void Update()
    {
        if (!moving) return;

        // Each frame closes a share of the remaining gap equal to speed times deltaTime, so at 2.5
        // and 60 fps that is about 4 percent per frame.
        transform.SetPositionAndRotation(Vector3.Lerp(transform.position, cameraPosition, placingSpeed * Time.deltaTime),
            Quaternion.Slerp(transform.rotation, cameraRotation, rotationSpeed * Time.deltaTime));

        // Arrival needs a distance under 0.01 and Unity's approximate quaternion equality; the
        // callback then fires once.
        if ((transform.position - cameraPosition).magnitude < 0.01f && transform.rotation == cameraRotation)
        {
            callback?.Invoke();
            moving = false;
        }
    }

    public void SetCameraPlaceForce(SceneCameraPlace place)
    {
        // Resets the speed to Normal and clears the callback; if no place is found, the snap goes
        // to the previously stored target.
        SetCameraPlace(place);
        transform.SetPositionAndRotation(cameraPosition, cameraRotation);
        moving = false;
    }

    public void ClearCallbackAction() => callback = null;

    public void SetCameraForce(Transform target)
    {
        // Leaves the callback, CurrentCameraPlace and any running tween untouched.
        transform.SetPositionAndRotation(target.position, target.rotation);
        moving = false;
    }
}
