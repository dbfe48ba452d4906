/*
 * Tracks, for each CallbackAction, a count of outstanding Add calls and the time of the last Add.
 * The Start entry's time acts as a cutoff, so Finish and IsNotEmpty ignore any action last added
 * before the latest Add(Start). Reset must run first, because every member indexes the dictionary
 * and a missing key throws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ActiveCallbacks {
    /// <summary>
    /// x holds the outstanding count and y the Time.time of the most recent Add.
    /// </summary>
    private Dictionary<CallbackAction, Vector2> callbackActions = new Dictionary<CallbackAction, Vector2>();

    public Vector2 StartAction {
        get {
            return callbackActions[CallbackAction.Start];
        }
    }

    public void Reset() {
        Array values = Enum.GetValues(typeof(CallbackAction));
        for (int i = 0; i < values.Length; i++) {
            callbackActions[(CallbackAction)values.GetValue(i)] = Vector2.zero;
        }
    }

    public bool IsNotEmpty() {
        Array values = Enum.GetValues(typeof(CallbackAction));
        for (int i = 0; i < values.Length; i++) {
            CallbackAction callAction = (CallbackAction)values.GetValue(i);
            // Example: with Start added at 10s, an action added at 12s with x 1 makes this true,
            // while an action last added at 8s is ignored.
            if (callAction != CallbackAction.Start && callbackActions[callAction].y >= callbackActions[CallbackAction.Start].y && callbackActions[callAction].x > 0) return true;
        }
        return false;
    }

    public void Add(CallbackAction callbackAction) {
        Vector2 callbackInfo = callbackActions[callbackAction];
        callbackInfo.Set(callbackInfo.x + 1, Time.time);
        callbackActions[callbackAction] = callbackInfo;
    }

    public bool Finish(CallbackAction callbackAction) {
        Vector2 callbackInfo = callbackActions[callbackAction];
        if (callbackInfo.y >= callbackActions[CallbackAction.Start].y) {
            callbackInfo.x -= 1;
            callbackActions[callbackAction] = callbackInfo;
            return true;
        }
        return false;
    }
}
