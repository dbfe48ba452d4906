/*
 * Plays the character's reaction animations one after another through a queue. Hello, Happy,
 * Angry, Dance and EatSushi each build an AnimationContainer and pass it to AddAnimation.
 * AddAnimation starts the ShowAnimationQueue coroutine if none is running. For each entry, the
 * coroutine sets the staff, the animator parameter and the trigger, then waits for the clip length
 * or for SkipAnimation, fires the callbacks and resets. When Session.ShowAnimation is off, every
 * reaction except Hello bypasses the queue and notifies its callbacks through Session.I.Invoke.
 * Clip lengths come from the session's AnimationLengths table, looked up by clip name.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using AR.Utils;

using Api;

using DG.Tweening;

using UnityEngine;

using Utils;

public class SorobanAnimator : Singleton<SorobanAnimator>
{
    [SerializeField]
    private GameObject sticks;

    [SerializeField]
    private GameObject roll;

	[SerializeField]
	private StaffController staff;

    private Animator animator;

	/// <summary>
	/// Trigger hashes are computed once in Awake, so later calls pass ints rather than strings to
	/// the animator.
	/// </summary>
	private int tWaveId;
	private int tHappyId;
	private int tAngryId;
	private int tDanceId;
    private int tSushiEatId;

    /// <summary>
    /// These integer parameters choose which variant of the dance, happy or angry clip plays.
    /// </summary>
    private int pDanceId;
    private int pHappyId;
    private int pAngryId;

    /// <summary>
    /// This float parameter is read every IK pass and used as the left-hand IK weight.
    /// </summary>
    private int pLeftHandIKId;

    /// <summary>
    /// Holds the hash of each clip name in AnimationLengths and is rebuilt by
    /// SetAnimationsDictionary.
    /// </summary>
    private ArrayList activeAnimationsHash = new ArrayList();

    /// <summary>
    /// The local pose captured in Awake, which ResetPosition eases the character back to.
    /// </summary>
    private Vector3 defaultPos;
    private Vector3 defaultEuler;

    /// <summary>
    /// Set by SetSticksPosition, SetRollPosition or SetBowlPosition, each 0.25 units above the
    /// object.
    /// </summary>
    private Vector3 leftHandIKPosition;

    /// <summary>
    /// Set by SkipAnimation and cleared at the start of each queued entry, so a skip ends only the
    /// current clip.
    /// </summary>
    private bool skipCurrentAnimation;
    /// <summary>
    /// Set by ResetCharacter and cleared by ResetPosition once the character is back at its default
    /// pose.
    /// </summary>
    private bool resetPosition;

    /// <summary>
    /// Non-null while the queue coroutine runs. AddAnimation checks it so that only one coroutine
    /// drains the queue.
    /// </summary>
    private Coroutine animationWaitCrt;

    private Queue<AnimationContainer> animationQueue = new Queue<AnimationContainer>();
    private bool useDefaultAnimations;
    private Dictionary<string, float> animationDictionary;
    /// <summary>
    /// Stays true until the coroutine clears its handle, even after the last entry has been
    /// dequeued.
    /// </summary>
    public bool PlayingQueue => animationWaitCrt != null || animationQueue.Count > 0;

    public override void Awake()
    {
        base.Awake();

        this.animator = GetComponent<Animator>();

		tWaveId = Animator.StringToHash ("TriggerWave");
		tHappyId = Animator.StringToHash ("TriggerHappy");
		tAngryId = Animator.StringToHash ("TriggerAngry");
		tDanceId = Animator.StringToHash ("TriggerDance");
		tSushiEatId = Animator.StringToHash ("TriggerSushiEat");
        
        pHappyId = Animator.StringToHash("HappyId");
        pDanceId = Animator.StringToHash ("DanceId");
        pAngryId = Animator.StringToHash ("AngryId");

        pLeftHandIKId = Animator.StringToHash("LeftHandIK");
        
        // The default pose is captured before any animation can move the transform.
        defaultPos = transform.localPosition;
        defaultEuler = transform.localEulerAngles;

        // Unity objects test false when unassigned, so a missing prop is skipped instead of
        // throwing.
        if (sticks)
            sticks.SetActive(false);

        if (roll)
            roll.SetActive(false);

        SetAnimationsDictionary();
    }

    /// <summary>
    /// Each frame while resetPosition is set, the transform is eased toward its default pose.
    /// </summary>
    private void Update()
    {
        if (!resetPosition)
            return;

        ResetPosition();
    }

    /// <summary>
    /// The left hand is pulled toward leftHandIKPosition only while the queue plays. A LeftHandIK
    /// value of 0 leaves the hand to the clip, and 1 places it on the target.
    /// </summary>
    private void OnAnimatorIK(int layerIndex)
    {
        if (!PlayingQueue)
            return;

        float iKCoef = animator.GetFloat(pLeftHandIKId);

        animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, iKCoef);
        animator.SetIKPosition(AvatarIKGoal.LeftHand, leftHandIKPosition);
    }

    private void SetAnimationsDictionary()
    {
        activeAnimationsHash.Clear();

        // When useDefaultAnimations is set, Happy, Angry and Dance always pick variant 0 instead
        // of a random one.
        useDefaultAnimations = Session.I.useDefaultAnimations;

        animationDictionary = Session.I.AnimationLengths;
        foreach (var kp in animationDictionary)
        {
            // Keys are hashed with the same function the animator uses for parameter names.
            int key = Animator.StringToHash(kp.Key);
            activeAnimationsHash.Add(key);
        }
    }

    public void SkipAnimation()
    {
        skipCurrentAnimation = true;
    }

    /// <summary>
    /// Stopping the coroutine here also skips the callbacks of the entry it was waiting on, and the
    /// animator is then rebound.
    /// </summary>
    public void ResetQueue()
    {
        if (animationWaitCrt != null)
        {
            StopCoroutine(animationWaitCrt);
            animationWaitCrt = null;
        }

        ResetAnimation();
    }

	/// <summary>
	/// Hello always goes through the queue, even when ShowAnimation is off, and waits for the
	/// length of the Wave clip.
	/// </summary>
	public void Hello(ICallback callback = null)
    {
        var aData = new AnimationContainer
        {
            callback = callback,
            triggerId = tWaveId,
            fixedDelay = animationDictionary["Wave"],
            showStaff = true,
        };

        AddAnimation(aData);
    }

    public void Happy(Action callbackAction) => Happy(null, callbackAction);
    public void Happy(ICallback callback = null, Action callbackAction = null)
    {
        AudioController.I.PlayCorrectAnswer();

        if (!Session.ShowAnimation)
        {
            Session.I.Invoke(() =>
            {
                callback?.Notify(true, CallbackAction.Animation);
                callbackAction?.Invoke();

            }, 1);
        }
        else
        {
            // The int form of Random.Range excludes its maximum, so the variant is 0 to 3. Variant
            // 0 shows the staff with a middle grip, and the others hide it. For example, variant 2
            // waits for the length of Happy2.
            int randomId = useDefaultAnimations ? 0 : UnityEngine.Random.Range(0, 4);
            bool showStaff = randomId == 0;

            var aData = new AnimationContainer
            {
                callback = callback,
                callbackAction = callbackAction,
                triggerId = tHappyId,
                paramId = pHappyId,
                paramIdValue = randomId,
                showStaff = showStaff,
                gripType = showStaff ? 1 : 0,
                fixedDelay = animationDictionary["Happy" + randomId],
            };

            AddAnimation(aData);
        }
    }

    public void Angry(ICallback callback = null, Action callbackAction = null)
    {
        AudioController.I.PlayWrongAnswer();

        if (!Session.ShowAnimation)
        {
            Session.I.Invoke(() =>
            {
                callback?.Notify(true, CallbackAction.Animation);
                callbackAction?.Invoke();

            }, 1);
        }
        else
        {
            // Angry variants are also 0 to 3, and the staff shows for variants 0 and 3.
            int id = useDefaultAnimations ? 0 : UnityEngine.Random.Range(0, 4);
            bool showStaff = id == 0 || id == 3;

            var aData = new AnimationContainer
            {
                callback = callback,
                callbackAction = callbackAction,
                triggerId = tAngryId,
                paramId = pAngryId,
                paramIdValue = id,
                showStaff = showStaff,
                fixedDelay = animationDictionary["Angry" + id],
            };

            AddAnimation(aData);
        }
    }

    public void Angry(Action callback) => Angry(null, callback);
    public void Dance(int danceAudioId = 0, ICallback callback = null, Action callbackAction = null)
    {
        if (!Session.ShowAnimation)
        {
            // With animation off, Dance still plays the correct-answer sound. With animation on,
            // it waits for the length of the dance track that PlayDance returns.
            AudioController.I.PlayCorrectAnswer();
            Session.I.Invoke(() =>
            {
                callback?.Notify(true, CallbackAction.Animation);
                callbackAction?.Invoke();

            }, 1);
        }
        else
        {
            float time = AudioController.I.PlayDance(danceAudioId);

            var aData = new AnimationContainer
            {
                callback = callback,
                callbackAction = callbackAction,
                triggerId = tDanceId,

                fixedDelay = time,

                showStaff = false,
                paramId = pDanceId,
                paramIdValue = useDefaultAnimations ? 0 : UnityEngine.Random.Range(0, 3),
            };

            AddAnimation(aData);
        }
    }

    public void EatSushi(ICallback callback = null)
    {
        if (!Session.ShowAnimation)
        {
            Session.I.Invoke(() =>
            {
                callback?.Notify(true, CallbackAction.Animation);
            }, 1);
        }
        else
        {
            var aData = new AnimationContainer
            {
                callback = callback,
                triggerId = tSushiEatId,

                showStaff = true,
                fixedDelay = animationDictionary["EatSushi"],
            };

            AddAnimation(aData);
        }
    }

    internal void SetSticksPosition()
    {
        // The hand target sits 0.25 units above the table's sticks.
        leftHandIKPosition = TableManager.I.SticksPosition + Vector3.up * 0.25f;
    }

    internal void TakeSticks()
    {
        sticks.SetActive(true);
        TableManager.I.HideSticks();
    }

    internal void SetRollPosition()
    {
        leftHandIKPosition = TableManager.I.IKSushiPosition + Vector3.up * 0.25f;
    }

    internal void TakeRoll()
    {
        roll.SetActive(true);
        TableManager.I.DecrementSushiList();
    }

    internal void SetBowlPosition()
    {
        // The hand target is offset 0.1 units against the bowl's right axis and lifted 0.25 units.
        leftHandIKPosition = TableManager.I.BowlPosition - TableManager.I.bowl.right * 0.1f + Vector3.up * 0.25f;
    }

    internal void Dance(int danceAudioId, Action callback) =>
        Dance(danceAudioId, null, callback);

    internal void ApplySauce()
    {

    }

    internal void SwallowSushi()
    {
        roll.SetActive(false);
    }

    internal void PutDownSticks()
    {
        sticks.SetActive(false);
        TableManager.I.ShowSticks();
    }

    internal void AttachStaff()
    {
        staff.SetVisibility(true);
    }

    internal void DetachStaff()
    {
        staff.SetVisibility(false);
    }

    internal void HappyTop()
    {
        staff.FireworksExplosion();
    }


    private void AddAnimation(AnimationContainer ac)
    {
        DebugEx.Log(StringEx.AddColorTag($"Play animation {ac.triggerId}", Color.green, true), "", false, null);

        animationQueue.Enqueue(ac);

        // If a coroutine is already running, it will dequeue this entry after the current one.
        if (animationWaitCrt == null)
            animationWaitCrt = StartCoroutine(ShowAnimationQueue());
    }

    private IEnumerator ShowAnimationQueue()
    {
        while (animationQueue.Count > 0)
        {
            skipCurrentAnimation = false;
            UISkipAnimation.I.Toggle(true);
            var aContainer = animationQueue.Dequeue();

            staff.SetVisibility(aContainer.showStaff);

            // Grip type 0 grips the staff at the top, 1 grips it in the middle, and any other
            // value leaves the grip as it is.
            if (aContainer.gripType == 0)
                staff.GripTop();
            else if (aContainer.gripType == 1)
                staff.GripMiddle();

            // A paramId of 0 means no variant parameter is set, as with Hello and EatSushi.
            if (aContainer.paramId != 0)
                animator.SetInteger(aContainer.paramId, aContainer.paramIdValue);

            animator.SetTrigger(aContainer.triggerId);

            // A length of zero or less falls back to 0.2 s. The countdown drops by each frame's
            // deltaTime: a 1.5 s clip at 60 fps takes about 90 frames.
            float waitTime = (aContainer.fixedDelay > 0) ? aContainer.fixedDelay : 0.2f;
            while (waitTime > 0 && !skipCurrentAnimation)
            {
                waitTime -= Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            // Callbacks fire before the reset, so the listeners run while the clip's props are
            // still in place.
            aContainer.callback?.Notify(true, CallbackAction.Animation);
            aContainer.callbackAction?.Invoke();

            // Rebinding returns the animator to its default state before the next trigger is set.
            ResetAnimation();

            UISkipAnimation.I.Toggle(false);
            // Waiting one frame lets the rebind settle before the next entry's trigger.
            yield return null;
        }

        ResetCharacter();

        // The handle is cleared last, so PlayingQueue stays true through the final reset.
        animationWaitCrt = null;
    }

    private void ResetAnimation()
    {
        AudioController.I.Stop();

        if (animator != null)
        {
            animator.Rebind();
            ResetCharacter();
        }
    }

    private void ResetCharacter()
    {
        staff.SetVisibility(true);
        staff.GripTop();

        // This hands the return to the default pose over to Update instead of snapping back.
        resetPosition = true;

        UISkipAnimation.I.Toggle(false);

        roll.SetActive(false);
        sticks.SetActive(false);
    }

    private void ResetPosition()
    {
        // A factor of 2 times deltaTime moves about 3.3% of the remaining gap per frame at 60 fps.
        transform.localPosition = Vector3.Lerp(transform.localPosition, defaultPos, 2 * Time.deltaTime);
        transform.localEulerAngles = Vector3.Slerp(transform.localEulerAngles, defaultEuler, 2 * Time.deltaTime);

        // Within 0.1 units and 5 degrees, the pose snaps exactly to its default and the easing
        // stops.
        if ((transform.localPosition - defaultPos).magnitude < 0.1f && Vector3.Angle(transform.localEulerAngles, defaultEuler) < 5)
        {
            transform.localPosition = defaultPos;
            transform.localEulerAngles = defaultEuler;
            resetPosition = false;
        }
    }
}
