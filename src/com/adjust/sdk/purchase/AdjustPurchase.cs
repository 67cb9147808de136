// Stand-in for AdjustPurchase of the Adjust purchase SDK (Unity plug-in): the verification server is not
// reached; VerifyPurchaseAndroid calls back at once with a "not verified" answer, read through
// ADJPVerificationInfo as the SDK's answers are. It stands here, not in stubs/, because its callback
// takes src/'s ADJPVerificationInfo.
using System;
using Newtonsoft.Json.Linq;

namespace com.adjust.sdk.purchase
{
    public static class AdjustPurchase
    {
        public static void VerifyPurchaseAndroid(string itemSku, string itemToken, string developerPayload,
            Action<ADJPVerificationInfo> verificationInfoCallback, string sceneName)
        {
            if (verificationInfoCallback == null)
                return;
            JObject answer = new JObject();
            answer[ADJPUtils.KeyMessage] = "Purchase of " + itemSku + " not verified: the verification server is not reached";
            answer[ADJPUtils.KeyStatusCode] = "0";
            answer[ADJPUtils.KeyVerificationState] = ADJPVerificationState.ADJPVerificationStateNotVerified.ToString();
            verificationInfoCallback(new ADJPVerificationInfo(answer.ToString()));
        }
    }
}
