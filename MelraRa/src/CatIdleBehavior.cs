/*
 * Runs a cat's idle loop. Whenever the current Animator state has finished and no wait or walk is
 * running, Update picks a random animation index. Most picks just play a clip and then block new
 * picks for a random delay. Picking the moving index starts MoveAlongPath instead, which walks the
 * cat through the waypoints and then seats it. FeedCat interrupts a walk, puts the cat back at the
 * start pose and plays the eating clip with the bowl shown for five seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CatIdleBehavior : MonoBehaviour
{
    private const string animName = "anim";

    private const int waveAnimIndex = 0;
    private const int lickPawAnimIndex = 1;
    private const int standUpAnimIndex = 2;
    private const int lieDownAnimIndex = 3;
    private const int jumpUpAnimIndex = 4;
    private const int tailAnimIndex = 5;
    private const int walkCircleAnimIndex = 6;
    private const int movingAnimIndex = 7;
    private const int sitDownAnimIndex = 8;
    private const int idleAnimIndex = 9;
    private const int eatAnimIndex = 10;

    [SerializeField] private GameObject cat;
    [SerializeField] private Transform catStartPos;
    [SerializeField] private GameObject bowl;
    [SerializeField] private Animator animator;
    [SerializeField] private Transform[] waypoints;
    [SerializeField] private Transform[] reverseWaypoints;
    [SerializeField] private float minAnimationDelay = 4;
    [SerializeField] private float maxAnimationDelay = 7;
    [SerializeField] private float moveSpeed = 2f;
    [SerializeField] private float rotationSpeed = 2f;

    /// <summary>
    /// Exclusive upper bound for random picks; set in Start.
    /// </summary>
    private int animCount;
    private int lastAnimIndex = -1;
    private bool isWaiting;
    private bool isMoving;
    private bool atEndOfWaypoints = false;
    /// <summary>
    /// Kept so OnDisable and FeedCat can stop a walk in progress.
    /// </summary>
    private IEnumerator moveCoroutine;

    private void Start()
    {
        // Random.Range on ints excludes its maximum, so picks run 0 to 9 and the eating clip (10)
        // only ever plays through FeedCat.
        animCount = eatAnimIndex;
    }

    void Update()
    {
        // Check animation state and trigger new animation if not waiting or moving
        AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
        // A normalizedTime of 1 or more means the clip has played through once. Together with the
        // flags, this stops a clip from being cut short or a second pick from starting during a
        // delay or a walk.
        if (stateInfo.normalizedTime >= 1.0f && !animator.IsInTransition(0) && !isWaiting && !isMoving)
        {
            int randomAnimIndex = ChooseRandomAnimationIndex();
            PlayAnimation(randomAnimIndex);

            if (randomAnimIndex == movingAnimIndex)
            {
                moveCoroutine = MoveAlongPath();
                StartCoroutine(moveCoroutine);
                // A walk clears isMoving itself when it ends, so no delay is started here.
                return;
            }

            StartCoroutine(Wait(Random.Range(minAnimationDelay, maxAnimationDelay)));
        }
    }

    private void OnEnable()
    {
        cat.transform.position = catStartPos.transform.position;
        cat.transform.rotation = catStartPos.transform.rotation;
        // Each enable restarts the cat from the start pose, seated.
        PlayAnimation(sitDownAnimIndex);
    }

    private void OnDisable()
    {
        if (moveCoroutine != null)
        {
            StopCoroutine(moveCoroutine);
            moveCoroutine = null;
        }
        // Resetting the flags lets Update choose again on the next enable. Clearing
        // atEndOfWaypoints also means the next walk uses the forward waypoints.
        atEndOfWaypoints = false;
        isMoving = false;
        isWaiting = false;
    }

    private int ChooseRandomAnimationIndex()
    {
        return Random.Range(0, animCount);
    }

    private void PlayAnimation(int animIndex)
    {
        lastAnimIndex = animIndex;
        // The Animator's "anim" integer selects the clip, and the "play" trigger starts it.
        animator.SetInteger(animName, animIndex);
        animator.SetTrigger("play");
    }

    private IEnumerator MoveAlongPath()
    {
        isMoving = true;
        // Walks alternate: forward waypoints first, then reverseWaypoints, flipping at the end of
        // each walk.
        var path = atEndOfWaypoints ? reverseWaypoints : waypoints;

        foreach (Transform point in path)
        {
            // Move towards the waypoint
            while ((point.position - cat.transform.position).sqrMagnitude > .01f)
            {
                AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
                // Loops the walking clip by replaying it each time it finishes.
                if (stateInfo.normalizedTime >= 1.0f && !animator.IsInTransition(0))
                {
                    PlayAnimation(movingAnimIndex);
                }

                cat.transform.position = Vector3.MoveTowards(cat.transform.position, point.position, moveSpeed * Time.deltaTime);
                
                Vector3 directionToTarget = (point.position - cat.transform.position);

                // Checked because LookRotation with a zero direction cannot form a rotation.
                if (directionToTarget != Vector3.zero)
                {
                    var qrot = Quaternion.LookRotation(directionToTarget, Vector3.up);
                    // Lerps a fraction of the way each frame (rotationSpeed × deltaTime), so the
                    // turn eases toward the target.
                    cat.transform.rotation = Quaternion.Lerp(cat.transform.rotation, qrot, rotationSpeed * Time.deltaTime);
                }

                yield return null;
            }
        }

        atEndOfWaypoints = !atEndOfWaypoints;
        isMoving = false;
        PlayAnimation(sitDownAnimIndex);
    }

    private IEnumerator Wait(float time)
    {
        isWaiting = true;
        yield return new WaitForSeconds(time);
        isWaiting = false;
    }

    public void FeedCat()
    {
        if (moveCoroutine != null)
        {
            StopCoroutine(moveCoroutine);
            moveCoroutine = null;
            atEndOfWaypoints = false;
            isMoving = false;
        }

        cat.transform.position = catStartPos.transform.position;
        cat.transform.rotation = catStartPos.transform.rotation;
        bowl.SetActive(true);
        PlayAnimation(eatAnimIndex);
        StartCoroutine(OnCatAte());
    }

    private IEnumerator OnCatAte()
    {
        yield return new WaitForSeconds(5);
        bowl.SetActive(false);
    }
}
