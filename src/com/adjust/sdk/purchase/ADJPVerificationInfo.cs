/*
 * Holds a purchase-verification result built from a JSON string: the message, a numeric status
 * code and an optional verification state, each read through ADJPUtils key lookups.
 */
namespace com.adjust.sdk.purchase
{
    public class ADJPVerificationInfo
    {
        public int StatusCode { get; set; }
        public string Message { get; set; }
        public ADJPVerificationState? VerificationState { get; set; }

        public ADJPVerificationInfo() {}

        public ADJPVerificationInfo(string jsonString)
        {
            JSONNode parsedJson = JSON.Parse (jsonString);
            // Unparseable input returns early, leaving StatusCode 0 and Message and
            // VerificationState null.
            if (parsedJson == null) 
            {
                return;
            }

            this.Message           = ADJPUtils.GetJsonString (parsedJson, ADJPUtils.KeyMessage);
            string statusCodeString = ADJPUtils.GetJsonString (parsedJson, ADJPUtils.KeyStatusCode);
            string verificationStateString = ADJPUtils.GetJsonString (parsedJson, ADJPUtils.KeyVerificationState);

            // int.Parse throws if the status code string is missing or not numeric.
            this.StatusCode = int.Parse(statusCodeString);
            this.VerificationState = ADJPUtils.StringToVerificationState (verificationStateString);   
        } 
    }
}
