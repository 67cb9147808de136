// Stand-in for Unity IAP's CrossPlatformValidator (UnityEngine.Purchasing.Security): Validate reads the
// Unity IAP receipt ({"Store":..., "TransactionID":..., "Payload":...}) and throws IAPSecurityException
// for a malformed receipt, an unknown store or a store without key. The stand-in checks no signature,
// so even with a key it passes no receipt: the game's receipt check stays in force.
using System;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing.Security
{
    public class CrossPlatformValidator
    {
        readonly byte[] m_googlePublicKey;
        readonly byte[] m_appleRootCert;

        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
            m_googlePublicKey = googlePublicKey;
            m_appleRootCert = appleRootCert;
        }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            JObject receipt;
            try
            {
                receipt = JObject.Parse(unityIAPReceipt);
            }
            catch (Exception ex)
            {
                throw new IAPSecurityException("Invalid receipt data: " + ex.Message);
            }
            string store = Text(receipt["Store"]);
            if (Text(receipt["Payload"]) == null)
                throw new IAPSecurityException("Invalid receipt data: no payload");
            byte[] key;
            if (store == "GooglePlay")
                key = m_googlePublicKey;
            else if (store == "AppleAppStore" || store == "MacAppStore")
                key = m_appleRootCert;
            else
                throw new IAPSecurityException("Store not supported: " + store);
            if (key == null || key.Length == 0)
                throw new IAPSecurityException("No key for " + store + ": the receipt cannot be verified");
            throw new IAPSecurityException("Signature of the " + store + " receipt not verified by the stand-in");
        }

        static string Text(JToken token)
        {
            return token != null && token.Type == JTokenType.String ? (string)token : null;
        }
    }
}
