/*
 * Sometimes plays a random unlocked role feedback animation and writes whether one was played into
 * storeResult.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Role)]
    [Tooltip("随机已开启的角色反馈动画")]
    public class FsmIdleFeedback : FsmStateAction
    {
        [RequiredField]
        public FsmInt otherRandNum;
        [RequiredField]
        public FsmBool storeResult;

        public override void OnEnter()
        {
            base.OnEnter();

            storeResult.Value = false;
            var feedbacks = FeedbackManager.Singleton.feedbacks;
            int otherRand = otherRandNum.Value;
            // otherRand is raised to at least Count-1. With Count 3 and otherRandNum 5,
            // Random.Range(0, 7) picks from 0..6, and 0..2 hit, a 3 in 7 chance. With otherRandNum
            // 1, otherRand becomes 2, Range(0, 4) picks from 0..3, and 0..2 hit, a 3 in 4 chance.
            if (otherRand < feedbacks.Count)
            {
                otherRand = feedbacks.Count - 1;
            }
            // With no feedbacks, nothing plays and storeResult stays false.
            if (feedbacks.Count > 0)
            {
                int rand = Random.Range(0, feedbacks.Count - 1 + otherRand);
                if (rand < feedbacks.Count)
                {
                    FeedbackManager.Singleton.OnFeedback(rand);
                    storeResult.Value = true;
                }
            }
            Finish();
        }
    }
}
