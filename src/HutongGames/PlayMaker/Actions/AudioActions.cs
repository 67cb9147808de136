/*
 * Three audio actions: play music, play a sound after a delay, and stop music.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Audio)]
    public class AudioPlayMusic : FsmStateAction
    {
        [RequiredField]
        public FsmString music;

        public override void OnEnter()
        {
            Util.PlayMusic(music.Value);
            Finish();
        }
    }

    [ActionCategory(ActionCategory.Audio)]
    public class AudioPlaySound : FsmStateAction
    {
        [RequiredField]
        public FsmString music;
        public FsmFloat delay;

        public override void OnEnter()
        {
            // Finish runs right after the sound is scheduled, so the state can move on before the
            // sound plays. The delegate reads music.Value when the timer fires, not when it is
            // scheduled.
            Timer.AddDelayFunc(delay.Value, delegate() {
                Util.PlaySound(music.Value);
            });
            Finish();
        }
    }

    [ActionCategory(ActionCategory.Audio)]
    public class AudioStopMusic : FsmStateAction
    {
        public override void OnEnter()
        {
            AudioController.StopMusic();
            Finish();
        }
    }
}
