/*
 * Groups the two hands and passes each call on to both: callback reset, return to start, enable
 * and disable, and parent offsets. It also holds the movement speed and offsets that each Hand
 * reads, and maps built animation names to clip names that exist.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AR
{
    public class Hands : MonoBehaviour
    {
        /// <summary>
        /// The combined top-plus-bottom names for 6 to 9 beads are played by single clips, so
        /// plus_5_plus_3 becomes plus_8.
        /// </summary>
        public Dictionary<string, string> animationsFixDictionary = new Dictionary<string, string>
        {
            ["plus_5_plus_1"] = "plus_6",
            ["plus_5_plus_2"] = "plus_7",
            ["plus_5_plus_3"] = "plus_8",
            ["plus_5_plus_4"] = "plus_9",
            ["minus_5_minus_1"] = "minus_6",
            ["minus_5_minus_2"] = "minus_7",
            ["minus_5_minus_3"] = "minus_8",
            ["minus_5_minus_4"] = "minus_9"
        };

        public Hand leftHand;
        public Hand rightHand;
        public float speed = 2;
        public AbacusAnimator abacusAnimator;
        public float horizontalOffset = 1;
        public float verticalOffset = 1;
        public AbacusController abacus;

        /// <summary>
        /// Strips the hand prefix, looks up the rest and puts the prefix back; names not in the
        /// table come back unchanged. Example: l_hand_minus_5_minus_2 becomes l_hand_minus_7, while
        /// l_hand_minus_5 stays as it is.
        /// </summary>
        public string AnimationNameToFbxName(string handPrefix, string stateName)
        {
            string canonicName = stateName.Replace(handPrefix, "");
            if (animationsFixDictionary.ContainsKey(canonicName))
            {
                return handPrefix + animationsFixDictionary[canonicName];
            }

            return stateName;
        }

        /// <summary>
        /// Hand.Update reads this reference during reset slides.
        /// </summary>
        private void Start()
        {
            this.leftHand.abacus = abacus;
            this.rightHand.abacus = abacus;
        }

        public void ForceMoveToTarget()
        {
            leftHand.ForceMoveToTarget();
            rightHand.ForceMoveToTarget();
        }

        public void Reset(Action<float, bool> action)
        {
            leftHand.Reset(action);
            rightHand.Reset(action);
        }

        public void ToStart()
        {
            leftHand.ToStart();
            rightHand.ToStart();
        }

        /// <summary>
        /// Enabling the components lets each Hand's Update run again; while they are disabled, the
        /// parents don't move toward their targets.
        /// </summary>
        internal void Activate()
        {
            leftHand.enabled = true;
            rightHand.enabled = true;
        }

        internal void Disable()
        {
            leftHand.enabled = false;
            rightHand.enabled = false;
        }

        public void ToRelativeParentPosition(Vector3 vector3)
        {
            leftHand.ToRelativeParentPosition(vector3);
            rightHand.ToRelativeParentPosition(vector3);
        }
    }
}
