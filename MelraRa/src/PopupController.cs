/*
 * Shows popup messages one at a time from a queue. Show enqueues an item and starts the display
 * coroutine only when none is running. The coroutine uses the panel whose index equals the item's
 * PopupType, holds it for showTime in unscaled time so it runs even while paused, fades it for 0.5
 * s, then hides it and invokes the item's callback. SkipMessage ends both waits early, and SkipAll
 * also empties the queue.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Utils;

public class PopupController : Singleton<PopupController>
{
    public Popup[] warningPanels;
    Queue<PopupItem> messageQueue = new Queue<PopupItem>();
    Coroutine currentWarningCrt;
    bool skipCurrentMessage;
    bool skipAllMessage;

    public void Show(string text, float showTime = 1.5f, PopupType warningType = PopupType.Default, Action callback = null, string[] buttons = null, Action[] buttonsCallback = null)
    {
        // A new message cancels a pending SkipAll so it is not cleared on arrival.
        skipAllMessage = false;
        messageQueue.Enqueue(new PopupItem(text, showTime, warningType, buttons, buttonsCallback) { callback = callback });
        if (currentWarningCrt == null)
            currentWarningCrt = StartCoroutine(ShowWarningQueue(callback));
    }

    public void SkipMessage()
    {
        skipCurrentMessage = true;
    }
    
    public void SkipAll()
    {
        skipAllMessage = true;
        SkipMessage();
    }
    
    System.Collections.IEnumerator ShowWarningQueue(Action callback)
    {
        while (messageQueue.Count > 0)
        {
            skipCurrentMessage = false;
            PopupItem item = messageQueue.Dequeue();
            // warningPanels must be ordered to match the PopupType values.
            int panelId = (int)item.type;

            warningPanels[panelId].SetActive(true);
            warningPanels[panelId].ChangeTransparency(1);
            warningPanels[panelId].SetText(item.text);
            warningPanels[panelId].SetElement(item);

            float timer = item.showTime;
            while (timer > 0 && !skipCurrentMessage)
            {
                timer -= Time.unscaledDeltaTime;
                yield return new WaitForEndOfFrame();
            }

            // Alpha drops 1 per second from 1, so after the 0.5 s fade it is about 0.5; the line
            // that hides the panel then snaps it to 0.
            timer = .5f;
            var alpha = 1f;
            while (timer > 0 && !skipCurrentMessage)
            {
                timer -= Time.unscaledDeltaTime;
                alpha -= Time.unscaledDeltaTime;
                warningPanels[panelId].ChangeTransparency(alpha);
                yield return new WaitForEndOfFrame();
            }

            // The skip-all check runs after the current message ends, so that message's callback
            // still fires.
            if(skipAllMessage)
            {
                skipAllMessage = false;
                messageQueue.Clear();
            }

            warningPanels[panelId].ChangeTransparency(0f);
            warningPanels[panelId].SetActive(false);
            item.callback?.Invoke();
        }
        // Clearing the handle lets the next Show start a fresh coroutine.
        currentWarningCrt = null;
    }
}

public struct PopupItem
{
    public PopupType type;
    public float showTime;
    public string text;
    public string[] buttons;
    public System.Action[] buttonsCallback;
    public System.Action callback;

    /// <summary>
    /// callback is set to null here and filled in through Show's object initializer.
    /// </summary>
    public PopupItem(string text, float showTime, PopupType type, string[] buttons, System.Action[] buttonsCallback)
    {
        this.text = text;
        this.showTime = showTime;
        this.type = type;
        this.buttons = buttons;
        this.buttonsCallback = buttonsCallback;
        this.callback = null;
    }
}
