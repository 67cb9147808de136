/*
 * Registers a FlowerFall UI component under Game/UI whose Init adds no setup to its FsmUI base.
 */
using UnityEngine;
using UnityEngine.UI;
using HutongGames.PlayMaker;
using UnityEngine.EventSystems;
using CodeStage.AntiCheat.ObscuredTypes;


namespace FsmUI
{
    [AddComponentMenu("Game/UI/FlowerFall")]
    public class FlowerFall : FsmUI
    {
        protected override void Init()
        {

        }
    }
}
