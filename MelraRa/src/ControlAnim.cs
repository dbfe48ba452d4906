/*
 * Drives a character Animator through integer parameters. Idle animations fire when a random
 * countdown between minTime and maxTime runs out. PlayPositiveEmotions and PlayNegativeEmotions
 * start a body animation plus a face expression, then invoke a callback partway through. Every
 * pick goes through ChangeAnim, which pauses the countdown. RestartTimer then clears the
 * parameter, waits for the state on layer 1 to finish, and resumes the countdown unless
 * LessonsController.I.inState is set.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class ControlAnim : MonoBehaviour
{
    /// <summary>
    /// Public so other code can hold the idle countdown; ChangeAnim clears it and RestartTimer sets
    /// it again.
    /// </summary>
    [HideInInspector] public bool _goTimer = true;
    /// <summary>
    /// Shared by idle, positive and negative picks, so a new pick never repeats the previous index,
    /// even across categories.
    /// </summary>
    private int _lastTriggerIndex = -1;

    public Animator animator;
    private int _triggerIndex;
    /// <summary>
    /// Seconds waited after the parameter reset before the state length is read, giving the
    /// Animator time to enter the new state.
    /// </summary>
    private float _animTransition = 0.26f;
    private float _animDuration;

    public float minTime = 4f;
    public float maxTime = 10f;
    public float timer;

    [Header("Колличество анимаций")]
    [SerializeField] private int idleCount = 10;
    [SerializeField] private int posCount = 10;
    [SerializeField] private int negCount = 10;

    [Header("Имена параметров")]
    [SerializeField] private string idleName = "IDLE";
    [SerializeField] private string posName = "POS";
    [SerializeField] private string negName = "NEG";

    private void Start()
    {
        timer = Random.Range(minTime, maxTime);
    }
    private void Update()
    {
        if (_goTimer)
        {
            timer = timer - Time.deltaTime;
            if (timer <= 0)
            {
                ChangeAnim(idleName, idleCount);
            }
        }
    }
    private void ChangeAnim(string name, int animCount, System.Action callback = null)
    {
        _goTimer = false;
        // The integer Random.Range excludes its max, so animCount 10 yields 1 to 10 and leaves 0
        // as the no-animation value.
        _triggerIndex = Random.Range(1, animCount + 1);
        // Re-rolls until the index differs from the last pick.
        while (_lastTriggerIndex == _triggerIndex)
        {
            _triggerIndex = Random.Range(1, animCount + 1);
        }
        _lastTriggerIndex = _triggerIndex;
        animator.SetInteger(name, _triggerIndex);
        StartCoroutine(RestartTimer(name));
    }

    public void PlayPositiveEmotions(System.Action callback = null)
    {
        StartCoroutine(PlayPositiveEmotionsCoroutine(callback));
    }
    public void PlayNegativeEmotions(System.Action action = null)
    {
        StartCoroutine(PlayNegativeEmotoinsCoroutine(action));
    }


    IEnumerator RestartTimer(string name = null)
    {
        if (name != null)
        {
            yield return new WaitForSeconds(1);
            // Clears the parameter one second after it was set, leaving 0 until the next pick.
            animator.SetInteger(name, 0);
        }
        yield return new WaitForSeconds(_animTransition);
        // The length in seconds of the current state on layer 1 decides how long the countdown
        // stays paused.
        _animDuration = animator.GetCurrentAnimatorStateInfo(1).length;
        yield return new WaitForSeconds(_animDuration);
        timer = Random.Range(minTime, maxTime);
        // During a lesson state the countdown stays off, while timer has already been re-rolled
        // for when it resumes.
        if(!LessonsController.I.inState)
        {
            _goTimer = true;
        }
    }
    IEnumerator PlayPositiveEmotionsCoroutine(System.Action action = null)
    {
        ChangeAnim(posName, posCount);
        StartCoroutine(PlayFaceEmotoinsCoroutine("HappyFace"));
        yield return new WaitForSeconds(0.5f);
        var currentAnimationHeadLength = animator.GetCurrentAnimatorStateInfo(1).length;
        // For example, a 4-second state fires the callback 0.5 + 1 = 1.5 s after the call.
        yield return new WaitForSeconds(currentAnimationHeadLength * 0.25f);
        action?.Invoke();
    }
    IEnumerator PlayNegativeEmotoinsCoroutine(System.Action action = null)
    {
        // Same timing as the positive path; only the order of the face and body starts differs.
        StartCoroutine(PlayFaceEmotoinsCoroutine("SadFace"));
        ChangeAnim(negName, negCount);
        yield return new WaitForSeconds(0.5f);
        var currentAnimationHeadLength = animator.GetCurrentAnimatorStateInfo(1).length;
        yield return new WaitForSeconds(currentAnimationHeadLength * 0.25f);
        action?.Invoke();
    }

    IEnumerator PlayFaceEmotoinsCoroutine(string parameterName)
    {
        // Picks 1 or 2, because the integer max is exclusive.
        int emotionIndex = Random.Range(1, 3);
        animator.SetInteger(parameterName, emotionIndex);
        yield return new WaitForSeconds(1);
        animator.SetInteger(parameterName, 0);
    }
}
