// Stand-in for Unity IAP's IAPSecurityException (UnityEngine.Purchasing.Security): thrown by
// CrossPlatformValidator.Validate for a receipt that does not pass.
using System;

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message)
        {
        }
    }
}
