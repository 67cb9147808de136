// Stand-in for Unity IAP's UnityPurchasing (UnityEngine.Purchasing): Initialize opens a store holding
// the builder's products, with no prices, and calls the listener's OnInitialized at once. The store
// answers unpaid: InitiatePurchase calls OnPurchaseFailed with PaymentDeclined, unless a test has called
// StandardPurchasingModule.TestPaysNextPurchase. Apple's extension has no receipt and nothing to restore.
using System;

namespace UnityEngine.Purchasing
{
    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            Product[] products = new Product[builder.m_products.Count];
            for (int i = 0; i < products.Length; i++)
                products[i] = new Product(builder.m_products[i]);
            Store store = new Store(listener, new ProductCollection(products));
            listener.OnInitialized(store, store);
        }

        sealed class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            readonly IStoreListener m_listener;

            public Store(IStoreListener listener, ProductCollection products)
            {
                m_listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; private set; }

            public void InitiatePurchase(Product product, string payload)
            {
                string receipt = StandardPurchasingModule.TakeTestReceipt();
                if (receipt == null)
                {
                    Debug.Log("[Purchasing] " + product.definition.id + ": payment declined (the stand-in store answers unpaid)");
                    m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                product.receipt = receipt;
                m_listener.ProcessPurchase(new PurchaseEventArgs(product));
            }

            public T GetExtension<T>() where T : class
            {
                return this as T;
            }

            public void RefreshAppReceipt(Action<string> successCallback, Action errorCallback)
            {
                if (errorCallback != null)
                    errorCallback();
            }

            public void RestoreTransactions(Action<bool> callback)
            {
                if (callback != null)
                    callback(false);
            }
        }
    }
}
