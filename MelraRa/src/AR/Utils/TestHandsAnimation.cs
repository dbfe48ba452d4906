/*
 * Manual test harness that drives the scene's AbacusAnimator.
 */
using UnityEngine;

namespace AR.Utils
{
    public class TestHandsAnimation : MonoBehaviour
    {
        public GameType gameType;
        public int leftNumber;
        public int rightNumber;
        AbacusAnimator abacusAnimator;

        /// <summary>
        /// Plays leftNumber then rightNumber from a reset abacus, without the finishing step.
        /// </summary>
        public void Run()
        {
            abacusAnimator.Init(leftNumber, AbacusAnimationHelper.GetSteps(leftNumber, rightNumber, gameType),
                resetAbacus: true, finish: false);
        }

        public void Stop()
        {
            abacusAnimator.Stop();
        }

        private void OnEnable()
        {
            abacusAnimator = FindObjectOfType<AbacusAnimator>();
        }

        /// <summary>
        /// Fires the left hand's end-of-move callback manually; after Init that callback is
        /// ProcessSteps, so this pushes the queue on.
        /// </summary>
        public void Next()
        {
            abacusAnimator.hands.leftHand.onEndMove?.Invoke(0, false);
        }

        public void Add(int value)
        {
           abacusAnimator.Add(value);
        }
    }
}
