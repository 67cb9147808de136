/*
 * Implements PayImplement without any store behind it. It logs, reports init success, asks for the
 * wait UI, gives an empty price for every product, and performs no purchase, restore or renewal.
 */
using UnityEngine;

public class TestPayImplement : PayImplement
{
    public TestPayImplement()
    {
    }

    public void InitPayment()
    {
        Debug.Log ("Paying in test payment");
    }

    public bool IsShowWaitUI()
    {
        Debug.Log ("Paying in test payment");
        return true;
    }

	string PayImplement.GetProductPrice(string productID)
    {
		return string.Empty;
    }

    void PayImplement.AddProduct(string productID)
    {
        
    }
    void PayImplement.Purchase(string productID, PurchaseMethod payType, string sdkPayType)
    {
        Debug.Log ("Paying in test payment");
    }

    public PayImplementState GetInitState()
    {
        return PayImplementState.InitSuccess;
    }

    void PayImplement.RestorePurchases()
    {
        
    }

    void PayImplement.RenewSubscriptions()
    {
    }
}
