/*
 * Holds a callback together with the time it was scheduled and its delay.
 */
using System;
using UnityEngine;

public class ExecuteLaterAction
{
    public System.Action action;
    public float delay;
    public float startTime;

    public ExecuteLaterAction(System.Action action, float startTime, float delay)
    {
        this.action = action;
        this.startTime = startTime;
        this.delay = delay;
    }

    public float RestDelay(float pausedTime)
    {
        // Example: start 10, delay 3, paused at 11 leaves 2.
        return startTime + delay - pausedTime;
    }
}
