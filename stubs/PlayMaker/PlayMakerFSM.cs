// Stand-in for PlayMakerFSM (PlayMaker): the component that holds an Fsm and runs its state each frame.
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
    Fsm m_fsm;

    public Fsm Fsm
    {
        get
        {
            if (m_fsm == null)
            {
                m_fsm = new Fsm(this);
            }
            return m_fsm;
        }
    }

    public FsmVariables FsmVariables { get { return Fsm.Variables; } }

    void Update()
    {
        Fsm.Update();
    }
}
