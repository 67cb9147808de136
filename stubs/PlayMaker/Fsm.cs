// Stand-in for HutongGames.PlayMaker.Fsm (PlayMaker): the owner's variables and the actions of the
// state it is in. The state graphs are scene data and are not written, so a state is entered by
// handing it its actions; with no transitions, the Fsm is finished when they all are.
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class Fsm
    {
        readonly List<FsmStateAction> m_actions = new List<FsmStateAction>();

        public Fsm(MonoBehaviour owner)
        {
            Owner = owner;
            Variables = new FsmVariables();
        }

        public MonoBehaviour Owner { get; private set; }

        public GameObject GameObject { get { return Owner != null ? Owner.gameObject : null; } }

        public FsmVariables Variables { get; private set; }

        public bool Finished { get; private set; }

        /// <summary>
        /// Enters a state made of these actions: OnEnter on each in order; if all of them have
        /// finished, the state ends at once (OnExit on each).
        /// </summary>
        public void EnterState(params FsmStateAction[] actions)
        {
            ExitState();
            Finished = false;
            m_actions.AddRange(actions);
            foreach (FsmStateAction action in m_actions)
            {
                action.Fsm = this;
                action.Finished = false;
            }
            foreach (FsmStateAction action in m_actions.ToArray())
            {
                action.OnEnter();
            }
            CheckFinished();
        }

        /// <summary>One frame of the active state: OnUpdate on each action not yet finished.</summary>
        public void Update()
        {
            foreach (FsmStateAction action in m_actions.ToArray())
            {
                if (!action.Finished)
                {
                    action.OnUpdate();
                }
            }
            CheckFinished();
        }

        void CheckFinished()
        {
            if (m_actions.Count == 0)
            {
                return;
            }
            foreach (FsmStateAction action in m_actions)
            {
                if (!action.Finished)
                {
                    return;
                }
            }
            ExitState();
            Finished = true;
        }

        void ExitState()
        {
            FsmStateAction[] actions = m_actions.ToArray();
            m_actions.Clear();
            foreach (FsmStateAction action in actions)
            {
                action.OnExit();
            }
        }
    }
}
