// Stand-in for Unity IAP's interfaces (UnityEngine.Purchasing): IStoreListener (the game's side),
// IStoreController, IExtensionProvider and IAppleExtensions (the store's side).
using System;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// The game implements IStoreListener to get the store's results; the store side offers
    /// products, purchasing and extensions.
    /// </summary>
    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product, string payload);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : class;
    }

    public interface IAppleExtensions
    {
        void RefreshAppReceipt(Action<string> successCallback, Action errorCallback);
        void RestoreTransactions(Action<bool> callback);
    }
}
