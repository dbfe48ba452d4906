/*
 * Decides when to ask the player for a store review and remembers the outcome in
 * SecurePlayerPrefs. On iOS and Android, Start loads the saved state and hooks scene loads, so
 * each load of the "Soroban" scene runs TryShowReview. TryShowReview lets a review through only
 * for a non-guest who has not reviewed and has claimed a gift. When that gift was claimed in this
 * session, it waits ten minutes first. OnGiftClaimed stamps the claim time, and the launch methods
 * are virtual so a subclass can override them.
 */
using NaughtyAttributes;
using System;
using System.Collections;
using Utils;

public class InAppReviewManager : Singleton<InAppReviewManager>
{
    private const string PREFS_HAS_REVIEWED = "InAppReview_HasReviewed_v2";
    private const string PREFS_GIFT_CLAIMED_TICKS = "InAppReview_GiftClaimedTicks_v2";

    private const double GIFT_REVIEW_DELAY_MINUTES = 10.0;

    private bool _hasReviewed;
    private long _giftClaimedTicks;
    private bool _giftClaimedThisSession;

    protected bool reviewAPICalled = false;

    /// <summary>
    /// Direct accessors to the in-memory state; values set through them reach prefs only if
    /// SaveState runs afterwards.
    /// </summary>
    public bool HasReviewedInternal { get => _hasReviewed; set => _hasReviewed = value; }
    public long GiftClaimedTicksInternal { get => _giftClaimedTicks; set => _giftClaimedTicks = value; }
    public bool GiftClaimedThisSessionInternal { get => _giftClaimedThisSession; set => _giftClaimedThisSession = value; }

    protected virtual bool IsPlatformSupported =>
        UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer ||
        UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android;

    /// <summary>
    /// Short-circuits, so Session.I is read only when Session.CheckInstanceStatic(false) returns
    /// true; otherwise the user counts as not a guest.
    /// </summary>
    protected virtual bool IsGuestUser =>
        Session.CheckInstanceStatic(false) && Session.I.IsGuest;

    public override void Start()
    {
        base.Start();

        if (!IsPlatformSupported)
        {
            return;
        }

        LoadState();

        if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
        {
            StartCoroutine(InitAndroidReviewManager());
        }

        // Subscribed only on supported platforms. The unsubscribe in OnDestroy is still harmless
        // elsewhere, since removing a handler that was never added does nothing.
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDestroy()
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
        if (scene.name != "Soroban")
        {
            return;
        }

        TryShowReview();
    }

    private void LoadState()
    {
        _hasReviewed = SecurePlayerPrefs.GetBool(PREFS_HAS_REVIEWED);
        var giftTicksStr = SecurePlayerPrefs.GetString(PREFS_GIFT_CLAIMED_TICKS);
        // Ticks are stored as a string. A missing value reads as 0, which TryShowReview treats as
        // no gift claimed.
        _giftClaimedTicks = string.IsNullOrEmpty(giftTicksStr) ? 0L : long.Parse(giftTicksStr);
    }

    private void SaveState()
    {
        SecurePlayerPrefs.SetBool(PREFS_HAS_REVIEWED, _hasReviewed);
        SecurePlayerPrefs.SetString(PREFS_GIFT_CLAIMED_TICKS, _giftClaimedTicks.ToString(), true);
        SecurePlayerPrefs.Save();
    }

    public void OnGiftClaimed()
    {
        // Local-clock ticks, compared later against DateTime.Now, so both sides of the cooldown
        // use the same clock.
        _giftClaimedTicks = DateTime.Now.Ticks;
        _giftClaimedThisSession = true;
        SaveState();
        DebugEx.Log($"InAppReview: gift claimed, review will be offered after {GIFT_REVIEW_DELAY_MINUTES} minutes");
    }

    [Button]
    public void TryShowReview()
    {
        if (!IsPlatformSupported)
        {
            DebugEx.Log("InAppReview: skipped — platform not supported (current: " + UnityEngine.Application.platform + ")");
            return;
        }

        if (_hasReviewed)
        {
            DebugEx.Log("InAppReview: skipped — user already reviewed");
            return;
        }

        if (IsGuestUser)
        {
            DebugEx.Log("InAppReview: skipped — guest user");
            return;
        }

        if (_giftClaimedTicks <= 0)
        {
            DebugEx.Log("InAppReview: skipped — no gift claimed");
            return;
        }

        // Only enforce the 10-min cooldown right after a gift is claimed in this session.
        // On restart, if the user has never reviewed, always launch immediately.
        if (_giftClaimedThisSession)
        {
            var giftDateTime = new DateTime(_giftClaimedTicks);
            var elapsedSinceGift = DateTime.Now - giftDateTime;
            // Example: with the gift claimed 3.6 minutes ago, 6.4 minutes remain and the log shows
            // 6. At 10 minutes or more the review launches.
            if (elapsedSinceGift.TotalMinutes < GIFT_REVIEW_DELAY_MINUTES)
            {
                var remaining = GIFT_REVIEW_DELAY_MINUTES - elapsedSinceGift.TotalMinutes;
                DebugEx.Log(string.Format("InAppReview: waiting for gift cooldown — {0:F0} minutes remaining", remaining));
                return;
            }
        }

        DebugEx.Log("InAppReview: gift cooldown expired, launching review");
        LaunchPlatformReview();
    }

    [Button]
    public void LaunchPlatformReview()
    {
        // Every platform other than Android takes the iOS branch, including a direct call from the
        // inspector button.
        if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
        {
            StartCoroutine(LaunchAndroidReviewCoroutine());
        }
        else
        {
            LaunchStoreReviewiOS();
        }
    }

    /// <summary>
    /// Marks the review as done and saves it, so later TryShowReview calls stop at the _hasReviewed
    /// check.
    /// </summary>
    protected virtual void LaunchStoreReviewiOS()
    {
        reviewAPICalled = true;
        DebugEx.Log("InAppReview: iOS review requested (simulated)");
        _hasReviewed = true;
        SaveState();
    }

    /// <summary>
    /// Sets only reviewAPICalled and leaves _hasReviewed unchanged, so TryShowReview can reach this
    /// again on a later Soroban load.
    /// </summary>
    protected virtual IEnumerator LaunchAndroidReviewCoroutine()
    {
        reviewAPICalled = true;
        DebugEx.Log("InAppReview: Android review skipped (platform not available)");
        yield break;
    }

    private IEnumerator InitAndroidReviewManager()
    {
        yield break;
    }
}
