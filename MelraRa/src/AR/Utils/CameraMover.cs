/*
 * Flies a camera from a start pose to a target pose, outside AR only, and then shows the abacus
 * hands. Init arms the move once. Update moves the position at one unit per second, starts turning
 * within 2.5 units, and shows and activates the hands once the target rotation is reached.
 */
using UnityEngine;

namespace AR.Utils
{
    public class CameraMover : MonoBehaviour
    {
        public Transform targetCamera;
        public Transform startCamera;
        public AbacusAnimator abacusAnimator;
        private bool moveCameraToTarget;
        private bool waitAnimation;
        private int animState = 0;
        private float rotationSpeed;

        /// <summary>
        /// Later calls do nothing once a move is armed, and AR mode never arms it.
        /// </summary>
        public void Init(bool isAr)
        {
            if (!moveCameraToTarget && !isAr)
            {
                waitAnimation = true;
                moveCameraToTarget = true;
            }
        }

        private void Update()
        {
            if (moveCameraToTarget)
            {
                transform.position =
                    Vector3.MoveTowards(transform.position, targetCamera.position, Time.deltaTime);
                switch (animState)
                {
                    case 0:
                        if (Vector3.Distance(transform.position, targetCamera.position) < 2.5f)
                        {
                            // The per-frame angle grows by the frame time every frame, so the turn
                            // speeds up: after one second it is about one degree per frame.
                            rotationSpeed += Time.deltaTime;
                            transform.rotation =
                                Quaternion.RotateTowards(transform.rotation, targetCamera.rotation, rotationSpeed);
                            // Unity's quaternion equality is approximate, so this fires once the
                            // turn is close enough.
                            if (transform.rotation == targetCamera.rotation)
                            {
                                animState = 1;
                                abacusAnimator.SetHandsActive(true);
                                abacusAnimator.hands.Activate();
                            }
                        }

                        break;
                    case 1:
                        // Clears waitAnimation once the left hand's parent sits exactly at its
                        // local origin.
                        if (waitAnimation)
                        {
                            if (abacusAnimator.hands.leftHand.transform.parent.localPosition == Vector3.zero)
                            {
                                waitAnimation = false;
                            }
                        }

                        break;
                }
            }
        }

        private void Start()
        {
            transform.SetPositionAndRotation(startCamera.position, startCamera.rotation);
        }
    }
}
