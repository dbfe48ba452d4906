/*
 * Shows one indicator object per game type, chosen by the enum's integer value, and exposes a
 * static reset event. PlaceIndicator hides all indicators and then shows the matching one.
 * ResetIndicator hides them all and raises the event. In the school app, the event's handlers are
 * dropped whenever the school scene loads.
 */
using System;
using UnityEngine;

public class GameTypeIndicator : Singleton<GameTypeIndicator>
{
    public GameObject[] indicators;
    public static event Action resetIndicatorCallback;

    public NewDataStat _newStat;
    
    public override void Start()
    {
        base.Start();
        if (_newStat == null)
        {
            var obj = GameObject.FindGameObjectWithTag("NewStat");
            _newStat = obj?.GetComponent<NewDataStat>();
        }
        if (Session.IS_SCHOOL_APP)
        {
            // Assigning null inside the class removes every subscribed handler at once.
            Session.OnSchoolSceneLoadedCallback += () => resetIndicatorCallback = null;
        }
    }

    [NonSerialized]
    public int gameTypeId;
    public void PlaceIndicator(GameType gameType)
    {
        DisableAll();
        gameTypeId = (int) gameType;
        if (gameTypeId >= 0 && indicators.Length > gameTypeId)
            indicators[gameTypeId].SetActive(true);
    }

    public void ResetIndicator()
    {
        DisableAll();
        resetIndicatorCallback?.Invoke();
    }

    public void ToggleTrigger(bool value)
    {
        // Uses the index saved by PlaceIndicator; call that first. Game types without a matching
        // indicator are skipped.
        if (gameTypeId >= 0 && indicators.Length > gameTypeId)
            indicators[gameTypeId].GetComponent<Collider>().enabled = value;
    }

    private void DisableAll()
    {
        foreach (var i in indicators)
            i.SetActive(false);
    }
}
