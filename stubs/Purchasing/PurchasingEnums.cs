// Stand-in for the enums of Unity IAP (UnityEngine.Purchasing): ProductType, InitializationFailureReason,
// PurchaseFailureReason, PurchaseProcessingResult (the values that the game or the stand-in store use).
namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable
    }

    public enum PurchaseFailureReason
    {
        UserCancelled,
        PaymentDeclined
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }
}
