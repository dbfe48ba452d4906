/*
 * Makes the cat follow a target with a NavMeshAgent and picks animations from its movement. While
 * the agent moves, the moving animation plays. When it stops, the cat sits and a coroutine plays a
 * random idle animation after a random delay, repeating while the cat stays seated. SetTarget must
 * be called after enabling, because disabling clears the target, turns the agent off and stops the
 * idle loop.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.SceneManagement;

using UnityStandardAssets.Characters.ThirdPerson;

namespace School
{
    public class CatFollowPlayer : MonoBehaviour
    {
        /// <summary>
        /// Animations are chosen by this integer parameter together with the "play" trigger in
        /// PlayAnimation.
        /// </summary>
        const string animName = "anim";

        [SerializeField]
        private GameObject cat;

        [SerializeField]
        private Animator animator;

        [SerializeField]
        private int movingAnimIndex = 7;

        [SerializeField]
        private int sitAnimIndex = 8;

        [SerializeField] 
        private float idleMinDelay = 5f,
            idleMaxDelay = 7f;

        [SerializeField]
        private int[] idleAnimIndexes;

        [SerializeField] private UnityEngine.AI.NavMeshAgent agent;

        private Transform target;
        private bool isSitting;
        private Coroutine idleRoutine;

        private void OnEnable()
        {
            agent.enabled = true;
        }

        private void OnDisable()
        {
            target = null;
            agent.enabled = false;

            if (idleRoutine != null)
            {
                StopCoroutine(idleRoutine);
                idleRoutine = null;
            }
        }

        private void Update()
        {
            if (target == null)
            {
                return;
            }

            // The destination is set again every frame so the cat tracks a moving target.
            agent.SetDestination(target.position);

            if (agent.velocity.magnitude > 0.01f)
            {
                // This check keeps the trigger from firing again every frame while the cat walks.
                if (animator.GetInteger(animName) != movingAnimIndex)
                {
                    PlayAnimation(movingAnimIndex);
                }
                isSitting = false;

                if (idleRoutine != null)
                {
                    StopCoroutine(idleRoutine);
                    idleRoutine = null;
                }
            }
            else if (!isSitting)
            {
                PlayAnimation(sitAnimIndex);
                isSitting = true;
                idleRoutine = StartCoroutine(PlayRandomIdleAfterDelay());
            }
        }

        public void SetTarget(Transform newTarget)
        {
            target = newTarget;
        }

        private IEnumerator PlayRandomIdleAfterDelay()
        {
            // The delay is a float range, anywhere from 5 to 7 seconds with the defaults; the int
            // range below excludes the array length.
            float waitTime = Random.Range(idleMinDelay, idleMaxDelay);
            yield return new WaitForSeconds(waitTime);

            if (isSitting && idleAnimIndexes.Length > 0)
            {
                int randomIndex = Random.Range(0, idleAnimIndexes.Length);
                PlayAnimation(idleAnimIndexes[randomIndex]);
            }

            if (isSitting)
            {
                // The routine restarts itself, so an idle plays after each new delay until
                // movement clears isSitting and stops the current routine.
                idleRoutine = StartCoroutine(PlayRandomIdleAfterDelay());
            }
        }

        private void PlayAnimation(int animIndex)
        {
            animator.SetInteger(animName, animIndex);
            animator.SetTrigger("play");
        }

    }
}
