/*
 * Registers fixed setup data with singleton managers: which pet scores for each block color, and
 * the catalogue of purchasable items with their store ids and prices.
 */
using Newtonsoft;
using Newtonsoft.Json;
using UnityEngine;

public class Initor
{
  public static void InitPetScoreColor()
  {
    PetManager.Singleton.AddPetScoreColorMapping(TBlockColor.Block1, PetEnum.Pet_Anole1);
    PetManager.Singleton.AddPetScoreColorMapping(TBlockColor.Block2, PetEnum.Pet_Anole2);
    // Block6, not Block3, maps to the third pet, and Block3 and Block5 get no mapping here.
    PetManager.Singleton.AddPetScoreColorMapping(TBlockColor.Block6, PetEnum.Pet_Anole3);
    PetManager.Singleton.AddPetScoreColorMapping(TBlockColor.Block4, PetEnum.Pet_Anole4);

  }

  public static void InitPayment()
  {
    // The manager-wide purchase method is set first, while each item below passes
    // PurchaseMethod.None as its own method.
    PaymentManager.GetInstance().PayingMethod = PurchaseMethod.Unity_IAP;
    // Arguments are index, label, store product id, shown price text, numeric price, a gold amount
    // matching the label, then method.
    PaymentManager.GetInstance().AddPaymentItem(0, "1000 gold coins", "g7_cpba1711010.coins1000.99", "$0.99", 0.99f, 1000, PurchaseMethod.None);
    PaymentManager.GetInstance().AddPaymentItem(1, "5500 gold coins", "g7_cpba1711010.coins5500.499", "$4.99", 4.99f, 5500, PurchaseMethod.None);
    PaymentManager.GetInstance().AddPaymentItem(2, "12000 gold coins", "g7_cpba1711010.coins12000.999", "$9.99", 9.99f, 12000, PurchaseMethod.None);
    PaymentManager.GetInstance().AddPaymentItem(3, "25000 gold coins", "g7_cpba1711010.coins25000.1999", "$19.99", 19.99f, 25000, PurchaseMethod.None);
    PaymentManager.GetInstance().AddPaymentItem(4, "65000 gold coins", "g7_cpba1711010.coins65000.4999", "$49.99", 49.99f, 65000, PurchaseMethod.None);
    PaymentManager.GetInstance().AddPaymentItem(5, "150000 gold coins", "g7_cpba1711010.coins150000.9999", "$99.99", 99.99f, 150000, PurchaseMethod.None);
    // Gift packs pass 0 as the gold amount, and index 7 is added after indices 8 and 9.
    PaymentManager.GetInstance().AddPaymentItem(6, "gift pack discount", "g7_cpba1711010.giftbag.99", "$0.99", 0.99f, 0, PurchaseMethod.None);
    PaymentManager.GetInstance().AddPaymentItem(8, "gift pack discount499", "g7_cpba1711010.giftpack.499", "$4.99", 4.99f, 0, PurchaseMethod.None);
    PaymentManager.GetInstance().AddPaymentItem(9, "gift pack discount1499", "g7_cpba1711010.coins18000.1499", "$14.99", 14.99f, 0, PurchaseMethod.None);
    PaymentManager.GetInstance().AddPaymentItem(7, "gift pack step", "g7_cpba1711010.hotsale.99", "$0.99", 0.99f, 0, PurchaseMethod.None);
  }

  public static void CheckMapInit()
  {
  }
}
