/*
 * Plays a chapter intro. Init fades the Dark overlay in, shows the Content label after a delay of
 * 2 unless the experimental effect is on, and after a further delay of 1 fades the overlay back
 * out. With the experimental effect on, the label stays hidden and a SunEffect prefab is
 * instantiated instead.
 */
using UnityEngine;
using UnityEngine.UI;
using HutongGames.PlayMaker;
using System;
using UnityEngine.EventSystems;
using CodeStage.AntiCheat.ObscuredTypes;
namespace FsmUI
{
    [AddComponentMenu("Game/UI/NewChapter")]
    public class NewChapter : FsmUI
    {
        public int chapter;

        protected override void Init()
        {
            TweenAlpha tweenDark = this.transform.FindChild<TweenAlpha>("Dark");
            UILabel content = this.transform.FindChild<UILabel>("Content");
            // Hidden first so the label appears only once the delayed callback runs.
            content.gameObject.SetActive(false);

            tweenDark.ResetToBeginning();
            Timer.AddDelayFunc(2, delegate()
            {
                if(CastleEnviroment.Instance.ExperimentalEffect == false)
                    content.gameObject.SetActive(true);
                Timer.AddDelayFunc(1, () =>
                {
                    tweenDark.PlayReverse();
                    if (CastleEnviroment.Instance.ExperimentalEffect == true)
                    {
                        content.gameObject.SetActive(false);
                        UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Map/Experimental/SunEffect"));
                    }
                });
            });
            tweenDark.PlayForward();
        }

    }
}
