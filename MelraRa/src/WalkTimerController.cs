using System;
using Saves;
using TMPro;
using UnityEngine;

/// <summary>
/// The walk timer. The statics hold the day's walk data (WalkData) from the village config; the
/// component, shown during a walk, counts the saved walk time down and ends the walk at zero.
/// </summary>
public class WalkTimerController : MonoBehaviour
{
    /// <summary>
    /// The walk time the config grants, in seconds.
    /// </summary>
    public static float timerSeconds;
    public static bool canWalk;
    public static int quantityTasks;
    public static int questsCompletedToday;

    public static event Action OnTimeExpired;

    [SerializeField] private TMP_Text timerText;

    private static SaveFile SaveFile
    {
        get
        {
            SaveManager.InitSaveFile();
            return SaveManager.currentSave;
        }
    }

    /// <summary>
    /// Runs when the game scene loads. A student's walk time is counted by the server from the
    /// answers it got, so it replaces the saved time; a guest's saved time is kept, and
    /// UIBuildingConstructPanel refills it.
    /// </summary>
    public static void Init()
    {
        if (!Session.I.IsStudent)
            return;

        Api.VillageApi.GetWalkingTime(walkData =>
        {
            if (walkData == null)
                return;

            quantityTasks = walkData.quantityTasks;
            questsCompletedToday = walkData.questsCompleted;
            timerSeconds = walkData.walkingTime;
            canWalk = walkData.canWalk;
            SaveFile.walkTimeRemaining = timerSeconds;
            SaveFile.Save();
        });
    }

    /// <summary>
    /// A correct answer earns a minute of walk time. A save with no walk time yet is left alone,
    /// so that it still gets the full time first.
    /// </summary>
    public static void AddMinuteToTimeRemaining()
    {
        if (!SaveFile.walkTimeRemaining.HasValue)
            return;

        SaveFile.walkTimeRemaining += 60f;
        SaveFile.Save();
    }

    private void Update()
    {
        float remaining = Mathf.Max(0f, (SaveFile.walkTimeRemaining ?? 0f) - Time.deltaTime);
        SaveFile.walkTimeRemaining = remaining;
        if (timerText != null)
            timerText.text = TimeSpan.FromSeconds(Mathf.CeilToInt(remaining)).ToString(@"mm\:ss");

        if (remaining <= 0f)
        {
            SaveFile.walkTimeExpirationDate = DateTime.UtcNow;
            // Deactivated first (OnDisable saves), so that the walk ends once even though
            // quitting takes a frame.
            gameObject.SetActive(false);
            OnTimeExpired?.Invoke();
            Singleton<SimpleGameManager>.I.OnQuit();
        }
    }

    /// <summary>
    /// The time left is written to disk when the timer stops: at the end of a walk or a quest.
    /// </summary>
    private void OnDisable()
    {
        SaveFile.Save();
    }
}
