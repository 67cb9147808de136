/*
 * Runs a one-shot countdown. Each Update adds the frame's delta time, fires the callback once the
 * total exceeds the limit, then goes inactive.
 */
using System;
using UnityEngine;


public class PrivateTimer
{
    private float m_time;
    private float m_totalTime;
    private Action m_nextAction;
    private bool m_active;

    public PrivateTimer(float totalTime, Action nextAction)
    {
        m_active = true;

        m_totalTime = totalTime;
        m_nextAction = nextAction;
    }

    public void Update()
    {
        if (!m_active)
        {
            return;
        }

        m_time += Time.deltaTime;

        // Uses a strict comparison, so with totalTime 0 the callback fires on the first frame with
        // a positive delta.
        if (m_time > m_totalTime)
        {
            m_nextAction();
            m_active = false;
            m_nextAction = null;
        }
    }

    /// <summary>
    /// Cancels the countdown so later Update calls return early and the callback never runs.
    /// </summary>
    public void NotifyDestroy()
    {
        m_active = false; 
        m_nextAction = null;
    }

}
