// Stand-in for ADJPUtils of the Adjust purchase SDK (Unity plug-in): the keys of a verification answer and
// their reading. It stands here, not in stubs/, because it returns src/'s ADJPVerificationState.
using System;

namespace com.adjust.sdk.purchase
{
    public static class ADJPUtils
    {
        public const string KeyMessage = "message";
        public const string KeyStatusCode = "statusCode";
        public const string KeyVerificationState = "verificationState";

        public static string GetJsonString(JSONNode node, string key)
        {
            if (node == null)
                return null;
            JSONNode value = node[key];
            return value == null ? null : value.Value;
        }

        /// <summary>The state named by its enum name, or null for any other text.</summary>
        public static ADJPVerificationState? StringToVerificationState(string state)
        {
            ADJPVerificationState parsed;
            if (state != null && Enum.TryParse(state, out parsed) && Enum.IsDefined(typeof(ADJPVerificationState), parsed))
                return parsed;
            return null;
        }
    }
}
