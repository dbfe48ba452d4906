/*
 * Plays abacus arithmetic as a queue of hand-animated steps. Init, Add and AddNumbers fill
 * stepsCache with runs of AbacusStep, register ProcessSteps as both hands' end-of-move callback,
 * and move the scene camera, whose callback starts DoAnimationCrt. ProcessSteps takes the head
 * step and gives it to its hand if the two hands won't clash. It then adds the step's number to
 * currentNumber and pushes that to the abacus, and it runs again whenever a hand finishes a move.
 * When the queue drains it can finish: after a delay stepsProcessingEnd fires once and Stop resets
 * the hands, the abacus and the time scale.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AR.Utils;
using JetBrains.Annotations;
using School;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utils;

namespace AR
{
    public class AbacusAnimator : MonoBehaviour
    {
        public AbacusController abacusController;
        /// <summary>
        /// Value the animator believes the abacus shows; each accepted step adds its number here
        /// before the hand animation runs, and later steps are planned from it.
        /// </summary>
        public int currentNumber;

        [CanBeNull]
        public Hands hands;

        /// <summary>
        /// Objects shown and hidden together with the hands; SetHandsActive skips null entries.
        /// </summary>
        [ItemCanBeNull]
        public GameObject[] hideObjects;

        public bool isARMode;

        /// <summary>
        /// Called with a step's number each time ProcessSteps examines a head step, before it
        /// checks whether a hand can take that step.
        /// </summary>
        public Action<int> stepProcessing;
        /// <summary>
        /// Fired once by WaitAndGoBAckToBoard after the result has been shown, then cleared.
        /// </summary>
        public Action stepsProcessingEnd;

        /// <summary>
        /// Seconds the finished result stays up before stepsProcessingEnd and Stop; AddNumbers uses
        /// two thirds of it.
        /// </summary>
        public float timeShowAbacusResult;
        /// <summary>
        /// Applied to Time.timeScale while steps play, so it scales every WaitForSeconds delay and
        /// animation in the scene, not only the hands; finishing and Stop set it back to 1.
        /// </summary>
        public float animationTimeScale = 1f;

        /// <summary>
        /// Queue of runs: the first run's first step is always the next to play. An emptied run
        /// stays at the head until ProcessSteps removes it, which puts a one-second pause between
        /// runs.
        /// </summary>
        public List<List<AbacusStep>> stepsCache = new List<List<AbacusStep>>();
        /// <summary>
        /// Gate for ProcessSteps; it is cleared during the pause between runs, so hand callbacks
        /// arriving then are ignored.
        /// </summary>
        private bool active;
        /// <summary>
        /// Whether a drained queue in ProcessSteps starts FinishIt; Add passes false, so the abacus
        /// keeps its value.
        /// </summary>
        private bool _needFinish;

        private void Awake()
        {
            // A lesson change stops any playback and drops the callbacks; OnDestroy unsubscribes
            // so the static event stops calling this component.
            LessonsController.ChangedLesson += CleanAbacusElements;
        }

        private void OnDestroy()
        {
            LessonsController.ChangedLesson -= CleanAbacusElements;
        }

        private void Test()
        {
            stepsCache = new List<List<AbacusStep>>(3);
        }

        /// <summary>
        /// Replaces the queue with a run that builds leftNumber from zero (when resetAbacus is
        /// set), followed by result's steps. It then adjusts the queue for the school-app lesson
        /// flags and moves the camera; playback starts only when the camera callback runs
        /// DoAnimation.
        /// </summary>
        public void Init(int leftNumber, AbacusResult result, bool finish = true, bool nullify = false,
            bool resetAbacus = true)
        {
            _needFinish = finish;
            active = true;
            stepsCache.Clear();

            if (resetAbacus)
            {
                // ListToResult builds the steps that take the abacus from 0 to leftNumber;
                // ProcessHands then alternates the hands over them.
                List<AbacusStep> resetToNumber =
                    AbacusAnimationHelper.ListToResult(0, new List<int[]> {new int[] {0, leftNumber}});
                stepsCache.Add(resetToNumber);
                ProcessHands(resetToNumber);
            }

            stepsCache.Add(result.abacusSteps);
            // Empty runs are dropped here so ProcessSteps doesn't pause a second on them, for
            // example when leftNumber is 0 or result has no steps.
            stepsCache = stepsCache.Where(list => list.Count > 0).ToList();

            // Both hands now call ProcessSteps when a move ends, and each plays its initial pose
            // before its first column move.
            hands.Reset(ProcessSteps);

            // With nullify, a reset run sweeps the abacus to zero. It goes before everything when
            // setFirst is set; otherwise it replaces the last queued run, which is normally
            // result's steps.
            if (Session.IS_SCHOOL_APP & nullify)
            {
                if (LessonsController.I.setFirst)
                    stepsCache.Insert(0, new List<AbacusStep> {new AbacusStep(0, reset: true)});
                else
                {
                    "HI".Log();
                    if (stepsCache.Count > 0)
                    {
                        stepsCache.RemoveAt(stepsCache.Count - 1);
                    }

                    stepsCache.Add(new List<AbacusStep> {new AbacusStep(0, reset: true)});
                }

                // The reset step adds 0, so the tracked value is zeroed here to match the cleared
                // abacus.
                currentNumber = 0;
            }
            else if (Session.IS_SCHOOL_APP && LessonsController.I.setFirst)
            {
                "setFirst".Log();
                // The abacus is set straight to leftNumber without hands, so the queued run that
                // would set it is removed when resetAbacus queued it and it is still at index 0.
                abacusController.AnimateNumber(leftNumber);
                if (resetAbacus && stepsCache.Count > 0 && stepsCache[0] != result.abacusSteps)
                {
                    stepsCache.RemoveAt(0);
                }
                currentNumber = leftNumber;
            }
            else if (resetAbacus)
            {
                // A nonzero tracked value means beads are still set, so a reset run goes first;
                // otherwise the build-from-zero run can start directly.
                if (currentNumber != 0)
                {
                    stepsCache.Insert(0, new List<AbacusStep> {new AbacusStep(0, reset: true)});
                }

                // The build-from-zero run adds up to leftNumber, so counting starts at 0 either
                // way.
                currentNumber = 0;
            }

            // Lesson mode uses the example camera place at fast speed; other modes use the close
            // game view at normal speed.
            if (Session.IS_SCHOOL_APP && NewRoomController.I.testMode == Mode.Lesson)
            {
                SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.ExampleCameraPlace, DoAnimation,
                    CameraSpeed.Fast);
            }
            else
            {
                SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.GameActionCloseView, DoAnimation,
                    CameraSpeed.Normal);
            }
        }

        /// <summary>
        /// Plays number added to the current value, without resetting the abacus or finishing. The
        /// sign picks the game type, and currentNum replaces the tracked value only when it is
        /// positive, so 0 or -1 keeps it. Example: with 12 tracked, Add(-5) plans a Minus run from
        /// 12 that ends at 7.
        /// </summary>
        public void Add(int number, int currentNum = -1)
        {
            GameType gameType = number >= 0 ? GameType.Plus : GameType.Minus;
            if (currentNum != -1 && currentNum > 0)
            {
                currentNumber = currentNum;
            }

            AbacusResult abacusResult =
                AbacusAnimationHelper.GetSteps(currentNumber, number, gameType);
            Init(currentNumber, abacusResult, false, false, false);
        }

        public void SetHandsActive(bool flag)
        {
            foreach (var o in hideObjects)
            {
                if (o != null)
                {
                    o.SetActive(flag);
                }
            }
        }

        /// <summary>
        /// StopAllCoroutines also cancels the delayed calls this component started with Invoke,
        /// including the one-second resume in ProcessSteps, so active can stay false until the next
        /// Init or AddNumbers. The queue itself is not cleared here.
        /// </summary>
        public void Stop()
        {
            Time.timeScale = 1;
            StopAllCoroutines();
            hands.ToStart();
            SetHandsActive(false);
            abacusController.ResetAbacus();
            currentNumber = 0;
        }

        private void DoAnimation()
        {
            StartCoroutine(DoAnimationCrt());
        }

        /// <summary>
        /// The one-second wait runs at the previous time scale; animationTimeScale applies from the
        /// first step on.
        /// </summary>
        private IEnumerator DoAnimationCrt()
        {
            SetHandsActive(true);
            hands.Activate();
            yield return new WaitForSeconds(1f);
            Time.timeScale = animationTimeScale;
            ProcessSteps();
        }

        /// <summary>
        /// Called first from DoAnimationCrt, then from each hand's onEndMove (delay 0, isProcess
        /// false) and from itself (isProcess true) to start the second hand in parallel. Each call
        /// accepts at most one step and recurses after accepting it, so both hands can be busy at
        /// once.
        /// </summary>
        private void ProcessSteps(float delay = 0, bool isProcess = false)
        {
            if (!active)
            {
                return;
            }

            // FirstOrDefault gives null when no run is queued, which is the drained case.
            List<AbacusStep> steps = stepsCache.FirstOrDefault();
            if (steps == null || (steps.Count == 0 && stepsCache.Count == 0))
            {
                // In the recursive call a hand has just been started, so the hands go home only
                // when a hand's own callback finds nothing left.
                if (!isProcess)
                    hands.ToStart();
                if (_needFinish)
                {
                    FinishIt(timeShowAbacusResult, .1f);
                }

                // A pending school-app nullify restarts with a zero run and the default reset, so
                // the abacus is cleared after the result.
                if (Session.IS_SCHOOL_APP && LessonsController.I.nullify && !LessonsController.I.setFirst)
                {
                    LessonsController.I.nullify = false;
                    Init(0, AbacusAnimationHelper.GetSteps(0, 0, GameType.Plus), nullify: false);
                }

                return;
            }

            AbacusStep step = steps.FirstOrDefault();

            // The head run is used up: drop it, block callbacks for a second, then resume with the
            // next run.
            if (step == null)
            {
                stepsCache.RemoveAt(0);
                active = false;
                this.Invoke(() =>
                {
                    active = true;
                    ProcessSteps();
                }, 1f);
                return;
            }

            int number = step.number;

            if (stepProcessing != null)
            {
                stepProcessing.Invoke(number);
            }

            // The step's rightHand flag picks the hand; GetHandAction turns the step and the
            // current value into a column and a bead move.
            Hand hand = step.rightHand ? hands.rightHand : hands.leftHand;
            Hand another = hand.Another();

            HandAction handAction = AbacusAnimationHelper.GetHandAction(currentNumber, step);

            // A busy hand takes the step when its own move ends and its callback comes back here.
            if (hand.animate)
            {
                return;
            }

            // Both hands move together only if the other hand's step allows two hands and each
            // hand stays on its own side. The left hand's column must be greater than the other
            // hand's, and the right hand's column must be smaller. If the other hand has no
            // action, only the column test applies, against -1.
            if (another.animate)
            {
                if (another.handAction?.abacusStep.useTwoHands == false)
                {
                    return;
                }

                if (hand.handType == HandType.Left && handAction.column <= another.Column)
                {
                    return;
                }

                if (hand.handType == HandType.Right && handAction.column >= another.Column)
                {
                    return;
                }
            }

            hand.handAction = handAction;

            // The value and the abacus are updated as soon as a step is accepted, before the hand
            // reaches the column.
            currentNumber += number;

            abacusController.SetNumber(currentNumber);

            hand.ToActionMove(handAction, delay);
            // A reset step drops its whole run from the queue once a hand accepts it.
            if (step.reset)
            {
                stepsCache.RemoveAt(0);
            }

            // Drops the accepted step from its run; for a reset step that run is already out of
            // the queue.
            steps.RemoveAt(0);
            ProcessSteps(0f, true);
        }

        /// <summary>
        /// Alternates the hands starting with the left: indices 0, 2, 4 go left and 1, 3 go right,
        /// and every step may run alongside the other hand. A last step below 10 in magnitude moves
        /// to the right hand; three steps give left, right, left, and if the third is 5 it becomes
        /// right.
        /// </summary>
        private static void ProcessHands(IList<AbacusStep> steps)
        {
            for (int i = 0; i < steps.Count; i++)
            {
                steps[i].rightHand = i % 2 != 0;
                steps[i].useTwoHands = true;
            }

            if (steps.Count > 0 && Mathf.Abs(steps[steps.Count - 1].number) < 10)
            {
                steps[steps.Count - 1].rightHand = true;
            }
        }

        /// <summary>
        /// The hands start disabled and hidden, and both hand parents are shifted one unit back
        /// along z.
        /// </summary>
        private void Start()
        {
            if (hands != null)
            {
                hands.Disable();
                hands.leftHand.transform.parent.localPosition += Vector3.back;
                hands.rightHand.transform.parent.localPosition += Vector3.back;
                SetHandsActive(false);
            }
        }

        private void FinishIt(float showDelay, float resetDelay)
        {
            StartCoroutine(WaitAndGoBAckToBoard(showDelay, resetDelay));
        }

        /// <summary>
        /// Appends one run per number after any runs already queued; with setFirst, the tracked
        /// value is first taken from the abacus controller.
        /// </summary>
        public void AddNumbers(int[] nums, bool setFirst = false, bool nullify = false)
        {
            if (setFirst)
            {
                currentNumber = abacusController.currentNumber;
            }

            StartCoroutine(AddNumbersCoroutine(nums, setFirst, nullify));
        }

        public void CleanAbacusElements()
        {
            Stop();
            stepsProcessingEnd = null;
            stepProcessing = null;
        }

        /// <summary>
        /// The time scale returns to 1 before waiting, so showDelay and resetDelay are unscaled
        /// seconds; outside lesson mode, PaintNumber(false) is called first.
        /// </summary>
        private IEnumerator WaitAndGoBAckToBoard(float showDelay, float resetDelay)
        {
            if (NewRoomController.I.testMode != Mode.Lesson)
            {
                abacusController.PaintNumber(false);
            }

            Time.timeScale = 1;
            yield return new WaitForSeconds(showDelay);

            stepsProcessingEnd?.Invoke();
            stepsProcessingEnd = null;

            yield return new WaitForSeconds(resetDelay);
            Stop();
        }

        /// <summary>
        /// Each run starts from the running total, currentNumber plus all earlier numbers. Example:
        /// currentNumber 3 and nums {4, -2} give a Plus run from 3 and a Minus run from 7.
        /// </summary>
        private IEnumerator AddNumbersCoroutine(int[] nums, bool setFirst = false, bool nullify = false)
        {
            for (var i = 0; i < nums.Length; i++)
            {
                GameType gameType = nums[i] >= 0 ? GameType.Plus : GameType.Minus;
                int c = currentNumber;
                for (int j = i - 1; j >= 0; j--)
                {
                    c += nums[j];
                }

                AbacusResult abacusResult =
                    AbacusAnimationHelper.GetSteps(c, nums[i], gameType);
                stepsCache.Add(abacusResult.abacusSteps);
            }

            if (nullify)
            {
                stepsCache.Add(new List<AbacusStep> {new AbacusStep(0, reset: true)});
            }

            hands.Reset(ProcessSteps);
            active = true;
            SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.ExampleCameraPlace, DoAnimation, CameraSpeed.Normal);
            // Finishes once the queue is empty and both hands are idle; this path does not depend
            // on _needFinish.
            yield return new WaitUntil(() => stepsCache.Count == 0);
            yield return new WaitUntil(() => !hands.rightHand.animate && !hands.leftHand.animate);
            FinishIt(timeShowAbacusResult / 1.5f, 0.1f);
        }
    }
}
