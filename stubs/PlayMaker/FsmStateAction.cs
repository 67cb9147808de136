// Stand-in for HutongGames.PlayMaker.FsmStateAction (PlayMaker): one action of a state; Fsm calls its
// OnEnter, then OnUpdate each frame until it calls Finish, then OnExit.
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public abstract class FsmStateAction
    {
        public Fsm Fsm { get; internal set; }

        /// <summary>The object whose PlayMakerFSM runs this action.</summary>
        public GameObject Owner { get { return Fsm != null ? Fsm.GameObject : null; } }

        public string Name { get; set; }

        public bool Finished { get; internal set; }

        public virtual void Reset()
        {
        }

        public virtual void OnEnter()
        {
        }

        public virtual void OnUpdate()
        {
        }

        public virtual void OnExit()
        {
        }

        public void Finish()
        {
            Finished = true;
        }
    }
}
