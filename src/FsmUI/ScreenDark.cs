/*
 * Darkens the screen and then shows a localized message. Init resets the DarkBG fade and hooks its
 * finish to ShowText, which fills the label from the content key and shows the Decoration line.
 * Setting show to false clears both and plays the fade backwards.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace FsmUI
{
    [AddComponentMenu("Game/UI/ScreenDark")]
    public class ScreenDark : FsmUI 
    {
        public string content;

        public float darkTime = 3f;

        UILabel labelContent;
        TweenAlpha tweenDark;
        Transform line;

        /// <summary>
        /// Reading always returns false, and assigning true does nothing; only false has an effect.
        /// </summary>
        public bool show
        {
            get
            {
                return false;
            }
            set
            {
                if(value == false)
                    Hide();
            }
        }

        protected override void Init()
        {
            this.labelContent = transform.FindChild<UILabel>("Content");
            this.labelContent.text = string.Empty;
            this.tweenDark = this.transform.FindChild<TweenAlpha>("DarkBG");
            this.tweenDark.ResetToBeginning();
            this.line = this.transform.Find("Decoration");
            this.line.gameObject.SetActive(false);

            EventDelegate.Set(this.tweenDark.onFinished, new EventDelegate.Callback(this.ShowText));
        }


        private void ShowText()
        {
            this.labelContent.text = Localization.Get(content);
            this.line.gameObject.SetActive(true);
        }

        private void Hide()
        {
            // The ShowText hook is removed first so the text is not shown again when the reverse
            // fade finishes.
            this.tweenDark.onFinished.Clear();
            this.line.gameObject.SetActive(false);
            this.labelContent.text = string.Empty;
            this.tweenDark.PlayReverse();
        }
    }
}
