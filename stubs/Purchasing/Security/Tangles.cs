// Stand-in for the obfuscated key data that Unity IAP generates into a project, AppleTangle and
// GooglePlayTangle (UnityEngine.Purchasing.Security): no key is written here, so Data() is empty and no
// receipt can be verified.
namespace UnityEngine.Purchasing.Security
{
    public static class AppleTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }

    public static class GooglePlayTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }
}
