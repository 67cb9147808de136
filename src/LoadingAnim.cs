/*
 * Replays the UITweener on each direct child at a fixed interval, after an optional start delay.
 * Play restarts the delay clock and rewinds and disables those tweeners. Update then waits out
 * StartDelay and calls PlayLoading once every AnimInterval seconds. PlayLoading rewinds each child
 * tweener, plays it forward and records the time of this play.
 */
using System;
using System.Collections;
using UnityEngine;

public class LoadingAnim : MonoBehaviour
{
    private float m_lastLoadingAnimPlayTime;
    public float StartDelay;
    public float m_startTime;
    public float AnimInterval = 2f;
    public LoadingAnim()
    {
    }
    void Start()
    {
        this.m_startTime = Timer.GetSysTimeSinceStartUp();
    }
    /// <summary>
    /// Example: Play(1.5) called at time 10 keeps Update idle until 11.5.
    /// </summary>
    public void Play(float delay)
    {
        this.m_startTime = Timer.GetSysTimeSinceStartUp();
        this.StartDelay = delay;
        // Only direct children are visited, not this object or deeper descendants.
        IEnumerator enumerator = base.transform.GetEnumerator();
        try
        {
            while (enumerator.MoveNext())
            {
                Transform transform = (Transform)enumerator.Current;
                UITweener component = transform.GetComponent<UITweener>();
                if (component != null)
                {
                    component.enabled = false;
                    component.ResetToBeginning();
                }
            }
        }
        finally
        {
            // This finally block disposes the enumerator when it implements IDisposable, as a
            // foreach loop would.
            IDisposable disposable;
            if ((disposable = (enumerator as IDisposable)) != null)
            {
                disposable.Dispose();
            }
        }
    }
    void Update()
    {
        // The delay applies only when m_startTime is above 0.1 s. A start time recorded at or near
        // launch skips the delay.
        if (this.m_startTime > 0.1f && Timer.GetSysTimeSinceStartUp() < this.m_startTime + this.StartDelay)
        {
            return;
        }
        // m_lastLoadingAnimPlayTime starts at 0, so the first play happens as soon as the clock
        // passes AnimInterval. After that, plays are about AnimInterval apart.
        if (Timer.GetSysTimeSinceStartUp() > this.m_lastLoadingAnimPlayTime + this.AnimInterval)
        {
            this.PlayLoading();
        }
    }
    private void PlayLoading()
    {
        IEnumerator enumerator = base.transform.GetEnumerator();
        try
        {
            while (enumerator.MoveNext())
            {
                Transform transform = (Transform)enumerator.Current;
                UITweener component = transform.GetComponent<UITweener>();
                if (component != null)
                {
                    component.ResetToBeginning();
                    component.PlayForward();
                }
            }
        }
        finally
        {
            IDisposable disposable;
            if ((disposable = (enumerator as IDisposable)) != null)
            {
                disposable.Dispose();
            }
        }
        this.m_lastLoadingAnimPlayTime = Timer.GetSysTimeSinceStartUp();
    }
}
