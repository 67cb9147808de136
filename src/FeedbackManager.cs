/*
 * Plays one feedback animation at a time. Each feedback is a prefab loaded by name from Resources,
 * and its PlayMaker FSM is started with stored destination data; the live instance sits in the
 * global FSM variable CurrentFeedback. AddFeedback registers entries and returns the index that
 * OnFeedback later plays. When the slot is taken, OnFeedback keeps the index, and once the slot is
 * empty Update starts a PrivateTimer of 3 whose callback retries it. On its first call Update also
 * loads the Login feedback.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using HutongGames.PlayMaker;

public class FeedbackManager : SingletonClass<FeedbackManager>
{
    private bool loginFeedbackPlayed = false;
    /// <summary>
    /// PlayMakerGlobals shares this slot with the FSMs. A non-null value means a feedback, or
    /// FillEmpty's placeholder, occupies it.
    /// </summary>
    private FsmGameObject currentFeedback;
    public List<Feedback> feedbacks = new List<Feedback>();
    public FeedbackManager()
    {
        this.currentFeedback = PlayMakerGlobals.Instance.Variables.FindFsmGameObject("CurrentFeedback");
    }

    /// <summary>
    /// id must be an index returned by AddFeedback that is still in the list, since
    /// ClearRandomFeedback empties it.
    /// </summary>
    public void OnFeedback(int id)
    {
        Feedback feedback = this.feedbacks[id];

        PlayMakerFSM fsm = this.LoadFeedback(feedback.fsmName);
        // A null result means the slot is busy, the prefab is missing, or it has no FSM. In each
        // case the id is kept so Update can retry it later.
        if(fsm == null)
        {
            this.nextFeedbackId = id;
            return;
        }
        // A pending retry and its timer are dropped once this feedback actually starts.
        this.RemoveNextFeedback();
        SingletonClass<RoleLog>.Singleton.AddLog(string.Format("feedback {0}, dest({1},{2})",
            feedback.fsmName, (int)feedback.moveDestination.x, (int)feedback.moveDestination.y));
        
        MapGlobal.InitFeedbackFsmVar(feedback, fsm);
    }

    /// <summary>
    /// Returns null without loading anything while a feedback occupies the slot, so a busy slot
    /// never spawns a second instance.
    /// </summary>
    PlayMakerFSM LoadFeedback(string name)
    {
        if (this.currentFeedback.Value != null)
            return null;

        GameObject go = Resources.Load<GameObject>("Map/Feedback/" + name);
        if (go == null)
            return null;

        GameObject o = UnityEngine.Object.Instantiate<GameObject>(go);
        PlayMakerFSM fsm = o.GetComponent<PlayMakerFSM>();
        if(fsm == null)
            return null;

        // Idle FSMs are torn down and the map is prepared before the new instance takes the slot.
        MapGlobal.DestroyIdleFsm();
        MapGlobal.PrepareFeedback();
        
        if (this.currentFeedback.Value != null)
        {
            UnityEngine.Object.Destroy(this.currentFeedback.Value);
        }
        this.currentFeedback.Value = o;
        return fsm;
    }

    /// <summary>
    /// Cancels any pending retry as well as destroying the live instance, so nothing is replayed
    /// afterwards.
    /// </summary>
    public void DestroyCurrent()
    {
        this.RemoveNextFeedback();
        if (this.currentFeedback.Value != null)
        {
            UnityEngine.Object.Destroy(this.currentFeedback.Value);
        }
        this.currentFeedback.Value = null;
    }

    public void Update()
    {
        if (this.loginFeedbackPlayed == false)
        {
            this.LoadFeedback("Login");
            this.loginFeedbackPlayed = true;
        }

        if(this.nextFeedbackTimer != null)
        {
            this.nextFeedbackTimer.Update();
        }

        // A retry is scheduled only when an id is pending, no timer is running yet, and the slot
        // has emptied.
        if(nextFeedbackId >= 0 && this.nextFeedbackTimer == null && this.currentFeedback.Value == null)
        {
            this.nextFeedbackTimer = new PrivateTimer(3, this.NextFeedback);
        }
    }
    int nextFeedbackId = -1;
    PrivateTimer nextFeedbackTimer;
    /// <summary>
    /// Parks an empty GameObject in the slot so LoadFeedback refuses every feedback until
    /// DestroyCurrent clears it. StoryManager.StartStory uses this while a story runs.
    /// </summary>
    public void FillEmpty()
    {
        this.RemoveNextFeedback();
        this.currentFeedback.Value = new GameObject();
        this.currentFeedback.Value.name = "FeedbackManager Empty CurrentFeedback";
    }

    /// <summary>
    /// Deduplicates entries. A feedback with the same FSM name and a destination within 0.01 units
    /// returns the existing index; for example, destinations (1,1) and (1,1.005) share one entry.
    /// Otherwise a copy is appended and its new index returned.
    /// </summary>
    public int AddFeedback(BuildingFeedback f)
    {
        for (int i = 0; i < this.feedbacks.Count; i++ )
        {
            Feedback fs = this.feedbacks[i];
            if(fs.fsmName == f.fsmName)
            {
                Vector2 v = fs.moveDestination - f.moveDestination;
                if(Mathf.Abs(v.magnitude) < 0.01f)
                    return i;
            }
        }
        Feedback feedback = new Feedback();
        feedback.fsmName = f.fsmName;
        feedback.lookAt = f.lookAt;
        feedback.depthChange = f.depthChange;
        feedback.moveDestination = f.moveDestination;
        this.feedbacks.Add(feedback);
        return this.feedbacks.Count - 1;
    }

    public void ClearRandomFeedback()
    {        
        this.RemoveNextFeedback();
        this.feedbacks.Clear();
    }

    /// <summary>
    /// Resets the pending id to -1 and notifies and drops the timer, so no queued retry survives.
    /// </summary>
    void RemoveNextFeedback()
    {
        this.nextFeedbackId = -1;
        if (this.nextFeedbackTimer != null)
        {
            this.nextFeedbackTimer.NotifyDestroy();
        }
        this.nextFeedbackTimer = null;
    }

    void NextFeedback()
    {
        this.OnFeedback(this.nextFeedbackId);
    }

    public class Feedback
    {
        public string fsmName;
        public Vector2 moveDestination;
        public Vector2 lookAt;
        public int depthChange;
    }
}
