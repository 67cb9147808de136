/*
 * Connects Unity IAP to the game's PaymentManager through the PayImplement interface. Products are
 * registered as consumables on a ConfigurationBuilder, then InitPayment starts UnityPurchasing,
 * which calls back into OnInitialized or OnInitializeFailed. Purchases are validated locally
 * against the Google Play and Apple tangle data in ProcessPurchase, and each outcome is reported
 * to PaymentManager and to the static verifySuccess and verifyFailed hooks. On Apple platforms the
 * class also restores transactions and reads subscription expiry dates from a refreshed app
 * receipt.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using System;

public class IAPManager : IStoreListener,PayImplement
{

	/// <summary>
	/// Raised once for each Google Play receipt in a validated purchase, with the product ID,
	/// purchase token and the fixed "developmentPayInfo" string; Apple receipts never raise it.
	/// </summary>
	public static Action<string, string, string> verifySuccess;
	/// <summary>
	/// Raised when validation throws IAPSecurityException or when a purchase fails for any reason
	/// other than user cancellation.
	/// </summary>
	public static Action verifyFailed;

	string PayImplement.GetProductPrice(string productID)
	{
		// Reads the controller without checking IsInitialized, so it needs OnInitialized to have
		// run first.
		return controller.products.WithID(productID).metadata.localizedPriceString;
	}

	bool PayImplement.IsShowWaitUI(){
		// Returns false on Android and true on every other platform.
		if (Application.platform == RuntimePlatform.Android)
			return false;
		return true;
	}

    // Unity IAP objects 
    private IStoreController controller;
	private IExtensionProvider extensions;
	private ConfigurationBuilder builder;

    /// <summary>
    /// Stays null here, because no code in this class assigns it.
    /// </summary>
    private string m_subscriptionReceipt;

    bool valid_flag ;

	public IAPManager(){
        // The builder lives from construction until InitPayment, and AddProduct fills it in
        // between, so products must be added before InitPayment to be part of that initialization.
        builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        PaymentManager.GetInstance().PayingMethod = PurchaseMethod.Unity_IAP;
    }

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		// Storing both objects is what makes IsInitialized return true, which Purchase and
		// RestorePurchases check before doing anything.
		this.controller = controller;
		this.extensions = extensions;
		PaymentManager.GetInstance ().InitPaymentSDKResult = true;
		PaymentManager.GetInstance ().OnInitSucceed ();
		Debug.Log ("Init succeed with " + controller.products.all.Length+ " products");
	}

    public void RenewSubscriptions()
    {
        // Asks the Apple extension for a fresh app receipt, so this only works where the Apple
        // extension exists; the empty second callback ignores refresh failures.
        extensions.GetExtension<IAppleExtensions>().RefreshAppReceipt((string receiptData) => {
            Console.WriteLine(receiptData);
            var appleTangle = AppleTangle.Data();
            
            // Passes null for the Google Play tangle because an Apple app receipt is the only
            // thing validated here.
            var validator = new CrossPlatformValidator(null, appleTangle, Application.identifier);

            var result = validator.Validate(receiptData);

            Debug.Log("Receipt is valid. Contents:");
            foreach (IPurchaseReceipt productReceipt in result)
            {
                Debug.Log(productReceipt.productID);
                Debug.Log(productReceipt.purchaseDate);
                Debug.Log(productReceipt.transactionID);


                AppleInAppPurchaseReceipt appleRecipet = productReceipt as AppleInAppPurchaseReceipt;
                if (appleRecipet != null)
                {
                    Debug.Log(appleRecipet.originalTransactionIdentifier);
                    Debug.Log(appleRecipet.subscriptionExpirationDate);
                    Debug.Log(appleRecipet.cancellationDate);
                    Debug.Log(appleRecipet.quantity);
                    // Only receipts with an expiration year later than 2016 are forwarded; for
                    // example, a receipt expiring in 2015 is logged but never updates the
                    // subscription date.
                    if (appleRecipet.subscriptionExpirationDate.Year > 2016)
                    {
                        PaymentManager.GetInstance().OnUpdateSubscriptionDate(appleRecipet.subscriptionExpirationDate, appleRecipet.cancellationDate);
                    }
                   

                }           
            }
        }, () =>
        {
        });
    }

    public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("Init failed, reason = " + error.ToString());

	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		
		bool validPurchase = true;

		// A new validator is built for each purchase, with the Google Play and Apple tangles and
		// the app's bundle identifier.
		var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);

		try {
			// On Google Play, result has a single product ID.
			// On Apple stores, receipts contain multiple products.

			Debug.Log("Receipt start valid"+e.purchasedProduct.receipt);
			// Validate throws IAPSecurityException when the receipt fails the check, and the catch
			// below turns that into a rejected purchase.
			var result = validator.Validate(e.purchasedProduct.receipt);
			Debug.Log("Receipt is valid");
			// For informational purposes, we list the receipt(s)

			foreach (IPurchaseReceipt productReceipt in result) {
				Debug.Log(productReceipt.productID);
				Debug.Log(productReceipt.purchaseDate);
				Debug.Log(productReceipt.transactionID);

				GooglePlayReceipt gp = productReceipt as GooglePlayReceipt;
				if (gp != null && verifySuccess != null) {
					verifySuccess(gp.productID, gp.purchaseToken, "developmentPayInfo");
				}
			}
		}catch (IAPSecurityException exception) {
			Debug.Log("Invalid receipt");
			Debug.Log(exception.Message);

			Debug.Log("MyLog: IAPManager_ProcessPurchase PurchaseRejected.");
			// Only IAPSecurityException is caught here, so any other exception type leaves the
			// method before PaymentManager is told anything.
			validPurchase = false;
		}

		// We only prepare item when the purchase is recognized as valid.
		if (validPurchase) {
			// PaymentManager gets the raw receipt string, whichever store produced it.
			PaymentManager.GetInstance().OnPurchased(e.purchasedProduct.definition.id,e.purchasedProduct.receipt);
		} else {
			PaymentManager.GetInstance ().OnPurchaseFailed (e.purchasedProduct.definition.id,string.Empty);

			if (verifyFailed != null) {
				verifyFailed();
			}

		}
		Debug.Log( "MyLog: IAPManager_ProcessPurchase close blur area.");

		// Return a flag indicating whether this product has completely been received, or if the application needs 
		// to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
		// saving purchased products to the cloud, and when that save is delayed. 
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
	{
		Debug.Log("Purchase failed " + p.ToString());
		// Cancellation is reported through its own PaymentManager path and does not raise
		// verifyFailed.
		if (p == PurchaseFailureReason.UserCancelled) {
			PaymentManager.GetInstance().OnPurchaseCanceled();
		} else {
			PaymentManager.GetInstance().OnPurchaseFailed(i.definition.id, string.Empty);
			if (verifyFailed != null) {
				verifyFailed();
			}
		}
	}

	private bool IsInitialized()
	{
		return controller != null && extensions != null;
	}

	void PayImplement.AddProduct(string productID)
	{
		// Every product is registered as Consumable, whatever its ID.
		builder.AddProduct(productID, ProductType.Consumable);
	}

	void PayImplement.InitPayment()
	{
		UnityPurchasing.Initialize(this, builder);
	}

	public PayImplementState GetInitState()
	{
		// Returns InitSuccess whether or not initialization has finished.
		return PayImplementState.InitSuccess;
	}



	void PayImplement.RenewSubscriptions()
	{
		RenewSubscriptions ();
	}

	void PayImplement.Purchase(string productId,PurchaseMethod payType,string sdkPayType){

		if (IsInitialized())
		{
			// WithID can return null for an unknown ID, and that case falls through to the failure
			// log with the unavailable products.
			Product product = controller.products.WithID(productId);
			if (product != null && product.availableToPurchase)
			{
				Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
				// async
				controller.InitiatePurchase(product,"developmentPayInfo");
			}
			else
			{
				Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
			}
		}
		else
		{
			Debug.Log("BuyProductID FAIL. Not initialized.");
		}
	}

	void PayImplement.RestorePurchases(){
		if (!IsInitialized())
		{
			Debug.Log("RestorePurchases FAIL. Not initialized.");
			return;
		}

		// Restoring is only attempted on iPhone and macOS players; every other platform only logs.
		if (Application.platform == RuntimePlatform.IPhonePlayer ||
			Application.platform == RuntimePlatform.OSXPlayer)
		{
			Debug.Log("RestorePurchases started ...");

			// Fetch the Apple store-specific subsystem.
			var apple = extensions.GetExtension<IAppleExtensions>();
			// Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
			// the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
			apple.RestoreTransactions((result) => {
				// The first phase of restoration. If no more responses are received on ProcessPurchase then 
				// no purchases are available to be restored.
				Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
			});
		}
		// Otherwise ...
		else
		{
			Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
		}
	}
}
