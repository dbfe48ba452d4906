/*
 * Serializable bundle of animation settings, including a trigger, a fixed delay, a parameter pair,
 * staff and grip options, plus an interface callback and an action callback.
 */
using JetBrains.Annotations;
using UnityEngine;

[System.Serializable]
public class AnimationContainer
{
    public int triggerId;
    public float fixedDelay;
    public int paramId;
    public int paramIdValue;
    public bool showStaff;
    public int gripType;
    public ICallback callback;
    public System.Action callbackAction;
}
