/*
 * Plays a one-shot hop. Over duration the object grows toward scaleMultiplier and rises by
 * jumpHeight along a half sine wave, then snaps back to the scale and local position captured in
 * Awake.
 */
using System.Collections;
using UnityEngine;

public class ScalePulse : MonoBehaviour
{
    [SerializeField] private Collider collider;
    [SerializeField] private float scaleMultiplier = 1.2f;   // во сколько раз увеличится объект
    [SerializeField] private float jumpHeight = 0.5f;        // высота подпрыгивания
    [SerializeField] private float duration = 1f;            // сколько длится эффект

    private Vector3 _originalScale;
    private Vector3 _originalPosition;
    private Coroutine _pulseRoutine;

    private void Awake()
    {
        _originalScale = transform.localScale;
        _originalPosition = transform.localPosition;
    }

    public void PlayPulse()
    {
        // A restart mid-pulse does not compound the effect, since every frame scales from the
        // stored originals.
        if (_pulseRoutine != null)
            StopCoroutine(_pulseRoutine);

        _pulseRoutine = StartCoroutine(PulseRoutine());
    }

    private IEnumerator PulseRoutine()
    {
        float time = 0f;

        while (time < duration)
        {
            time += Time.deltaTime;
            // Example with the defaults: at time 0.5, t is 1, giving a scale of 1.2 and a lift of
            // 0.5. On the last frame, time can pass duration and t turns slightly negative until
            // the reset below.
            float t = Mathf.Sin(time / duration * Mathf.PI); // от 0 до 1 и обратно

            // увеличение масштаба
            float currentScale = 1f + t * (scaleMultiplier - 1f);
            transform.localScale = _originalScale * currentScale;

            // подпрыгивание вверх
            float currentHeight = t * jumpHeight;
            transform.localPosition = _originalPosition + Vector3.up * currentHeight;

            yield return null;
        }

        // вернуть всё на место
        transform.localScale = _originalScale;
        transform.localPosition = _originalPosition;
    }
}
