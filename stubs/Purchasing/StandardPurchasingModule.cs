// Stand-in for Unity IAP's StandardPurchasingModule (UnityEngine.Purchasing): the store module. The
// stand-in store answers unpaid; TestPaysNextPurchase is the stand-in's own hook for tests only (no game
// code calls it): the next purchase is paid with the given receipt, which the game's receipt check
// then judges.
namespace UnityEngine.Purchasing
{
    public class StandardPurchasingModule
    {
        static readonly StandardPurchasingModule s_instance = new StandardPurchasingModule();
        static string s_testReceipt;

        StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            return s_instance;
        }

        /// <summary>For tests only: the next InitiatePurchase is paid and hands this receipt to ProcessPurchase.</summary>
        public static void TestPaysNextPurchase(string receipt)
        {
            s_testReceipt = receipt;
        }

        internal static string TakeTestReceipt()
        {
            string receipt = s_testReceipt;
            s_testReceipt = null;
            return receipt;
        }
    }
}
