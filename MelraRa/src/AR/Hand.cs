/*
 * Animates one hand over the abacus. ToActionMove records a HandAction and, after an optional
 * delay, plays the initial pose on the first move and then a column clip named from the bead
 * changes. Meanwhile Update slides the hand's parent toward the chosen column. When the clip ends,
 * EndMove marks the hand idle, sends it home and calls onEndMove, which AbacusAnimator sets to its
 * ProcessSteps. Pending delays run as coroutines on this component, so ToStart's StopAllCoroutines
 * cancels them.
 */
using System;
using System.Linq;
using AR.Utils;
using JetBrains.Annotations;
using UnityEngine;
using Utils;
using Object = UnityEngine.Object;

namespace AR
{
    public class Hand : MonoBehaviour
    {
        /// <summary>
        /// True from ToActionMove until the clip's callback; the animator reads it so it won't give
        /// this hand a second step.
        /// </summary>
        public bool animate;
        public AnimationClip[] animationClips;
        public HandAction handAction;
        public Hands hands;
        public HandType handType;
        public Action<float, bool> onEndMove;
        /// <summary>
        /// Fingertip that reset slides use to find the column under it.
        /// </summary>
        public Transform finger;

        private Animator animator;
        private string currentStateName;

        private string handPrefix;

        private bool isEndMoveEvent;
        private bool isFirst;
        /// <summary>
        /// Column spacing in world units, measured in Start; MoveToColumn multiplies it by a column
        /// count.
        /// </summary>
        private float offsetColumn;

        /// <summary>
        /// Local position the parent moves toward each frame; zero is the resting place.
        /// </summary>
        private Vector3 parentTarget;
        private Vector3 startPosition;

        public AbacusController abacus;

        /// <summary>
        /// -1 whenever the hand is idle or has no action.
        /// </summary>
        public int Column =>
            handAction != null && animate ? handAction.column : -1;

        public Hand Another()
        {
            return handType == HandType.Left ? hands.rightHand : hands.leftHand;
        }

        public void ForceMoveToTarget()
        {
            transform.parent.localPosition = parentTarget;
        }

        /// <summary>
        /// Leaves exactly one callback and makes the next move start from the initial pose.
        /// </summary>
        public void Reset(Action<float, bool> action)
        {
            onEndMove = null;
            onEndMove += action;
            isFirst = true;
        }

        /// <summary>
        /// animate and handAction are set at once, so Column is valid during the delay.
        /// </summary>
        public void ToActionMove(HandAction action, float delay = 0, bool isEndMoveEvent = true)
        {
            this.isEndMoveEvent = isEndMoveEvent;
            animate = true;
            handAction = action;
            this.Invoke(() =>
            {
                if (isFirst)
                {
                    MoveToInitialPose();
                }
                else
                {
                    MoveToColumn();
                }

                isFirst = false;
            }, delay);
        }

        /// <summary>
        /// Stopping coroutines drops any pending clip callback, so EndMove and onEndMove won't fire
        /// for the interrupted move.
        /// </summary>
        public void ToStart()
        {
            StopAllCoroutines();
            MoveToStart();
            animate = false;
        }

        public void ToRelativeParentPosition(Vector3 vector3)
        {
            transform.parent.localPosition += vector3;
        }

        /// <summary>
        /// Setting the target back to start makes the parent slide home after every move.
        /// </summary>
        private void EndMove()
        {
            animate = false;
            parentTarget = startPosition;
            if (isEndMoveEvent)
            {
                onEndMove.Invoke(0, false);
            }
        }

        /// <summary>
        /// Moves at hands.speed units per second of scaled time.
        /// </summary>
        private void Update()
        {
            transform.parent.localPosition = Vector3.MoveTowards(transform.parent.localPosition, parentTarget,
                Time.deltaTime * hands.speed);

            // During a reset slide, the column nearest the finger is cleared once the finger's x
            // in that column's local space drops below 0.01, that is, once the finger reaches or
            // passes that column.
            if (handAction != null && handAction.reset)
            {
                var column = abacus.abacusColumns.OrderBy(column => Vector3.Distance(column.transform.position, finger.position))
                    .FirstOrDefault();
                if (column == null) return;

                if (column.transform.InverseTransformPoint(finger.position).x < 0.01f)
                {
                    column?.AnimateDigit(0, true);
                }
            }
        }

        private void MoveToInitialPose()
        {
            Play(handPrefix + "initial_pose", MoveToColumn);
        }

        /// <summary>
        /// The right hand counts columns leftward from its start, and the left hand counts from the
        /// far end. With 7 columns and spacing 0.1, column 2 puts the right hand 0.2 left of start
        /// and the left hand 0.4 right of it, before the side and vertical offsets.
        /// </summary>
        private void MoveToColumn()
        {
            if (handAction == null)
            {
                return;
            }

            Vector3 columnOffset;
            if (handAction.isRight)
            {
                columnOffset = offsetColumn * handAction.column * -1 * Vector3.right;
            }
            else
            {
                columnOffset = (offsetColumn * (hands.abacusAnimator.abacusController.abacusColumns.Length - 1 - handAction.column)) *
                               Vector3.right;
            }

            parentTarget = startPosition + columnOffset +
                           (handAction.isRight ? -1 : 1) * hands.horizontalOffset * Vector3.right +
                           hands.verticalOffset * Vector3.up;
            // State names join a top part (plus_5 or minus_5) and a bottom part (plus_ or minus_
            // with a bead count); when subtracting, the count is 4 minus newBottomNumber. Example:
            // top 1, bottom 2 and newBottomNumber 2 give r_hand_plus_5_plus_2, which
            // AnimationNameToFbxName maps to r_hand_plus_7.
            string stateName = handPrefix;
            string bottomHand = handAction.bottom > 0 ? "plus_" : "minus_";
            string topHand = handAction.top > 0 ? "plus_" : "minus_";

            if (handAction.top != 0)
            {
                stateName += topHand + "5_";
            }

            if (handAction.bottom != 0)
            {
                int num = handAction.newBottomNumber;

                if (handAction.bottom < 0)
                {
                    num = 4 - num;
                }

                stateName += bottomHand + num;
            }

            // A reset plays the slide clip from the rest position and skips the column bead
            // animation; Update does the clearing.
            if (handAction.reset)
            {
                stateName = handPrefix + "slide";
                parentTarget = startPosition;
            }

            // Trim removes the trailing underscore left when only the top part is present.
            stateName = hands.AnimationNameToFbxName(handPrefix, stateName.Trim('_'));

            Play(stateName, EndMove, !handAction.reset);
        }

        private void MoveToStart()
        {
            if (currentStateName != null && !currentStateName.Contains("final_pose"))
            {
                Play(handPrefix + "final_pose", () => { animate = false; });
            }

            parentTarget = startPosition;
        }

        /// <summary>
        /// The Animator state is crossfaded by name, and the clip with the same name sets the
        /// timing. A missing clip logs a warning and runs action at once, so the sequence still
        /// advances. Otherwise the column's beads animate at 40% of the clip length and action runs
        /// when the clip ends; both delays follow Time.timeScale.
        /// </summary>
        private void Play(string stateName, [CanBeNull] Action action = null, bool abacusAnimation = false)
        {
            currentStateName = stateName;
            animator.CrossFade(stateName, 0.2f);

            AnimationClip clip = animationClips.FirstOrDefault(clip => clip.name == stateName);
            if (clip == null)
            {
                DebugEx.LogWarning("Hand animation clip not found: " + stateName, "");
                action?.Invoke();
                return;
            }

            if (abacusAnimation)
            {
                this.Invoke(() =>
                {
                    hands.abacusAnimator.abacusController.AnimateColumn(handAction.column);
                }, clip.length/2.5f);
            }

            if (action != null)
            {
                this.Invoke(action, clip.length);
            }
        }

        /// <summary>
        /// Spacing is the distance between the first bead of column 1 and the first bead of column
        /// 0, so the abacus needs at least two columns.
        /// </summary>
        private void Start()
        {
            AbacusController abacus = hands.abacusAnimator.abacusController;
            offsetColumn = Vector3.Distance(abacus.abacusColumns[1].top2bottomItems[0].transform.position,
                abacus.abacusColumns[0].top2bottomItems[0].transform.position);

            animator = GetComponent<Animator>();
            parentTarget = startPosition = Vector3.zero;
            handPrefix = (handType == HandType.Right ? "r_" : "l_") + "hand_";
        }
    }
}
