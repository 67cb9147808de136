/*
 * Holds the game's catalog of purchasable products, runs each purchase through a PayImplement
 * backend, and keeps the player's coin balance in step across an in-memory obscured counter, DB
 * storage and LocalUser.Current.Coins. Catalog entries are PaymentItem objects keyed by pay index,
 * each holding one PaymentSubItem variant per PurchaseMethod, and Init registers every variant's
 * product ID with the backend before starting it. A purchase starts in BuyCoins, BuyItem or
 * BuyGiftBag and goes through Pay, which records the current item and callback. The backend then
 * reports back through OnPurchased, OnPurchaseFailed or OnPurchaseCanceled. Success reports are
 * queued and acted on only in Update, which runs the stored callback and records statistics, and
 * GetInstance gives access to one shared manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameAnalyticsSDK;
using Facebook.Unity;
using GameAnalyticsSDK.Wrapper;

public class PaymentManager
{
    /// <summary>
    /// Set by every constructor call, so the most recently created manager is the one GetInstance
    /// returns.
    /// </summary>
    private static PaymentManager m_instance = null;

    /// <summary>
    /// BuyCoins, BuyItem and BuyGiftBag refuse to start a purchase while this is false.
    /// </summary>
    public bool InitPaymentSDKResult = false;
    /// <summary>
    /// Passed as the cart type on every GameAnalytics business event sent by
    /// PaymentSuccessStatistics.
    /// </summary>
    public string CartType;
    /// <summary>
    /// When true, Init creates the backend and registers products but does not start it, and
    /// Reconnect can start it later.
    /// </summary>
    public static bool DelayInit = false;

    /// <summary>
    /// Created as an IAPManager in Init and null until then, so RenewSubscriptions, Restore and
    /// Pay's purchase step need Init to have run first.
    /// </summary>
    private PayImplement m_payImplement;

    public long CurPurchasingOrder;
    /// <summary>
    /// Both AddPaymentItem overloads keep pay indexes unique here: one reuses an existing entry,
    /// and the other throws on a duplicate.
    /// </summary>
    List<PaymentItem> PaymentItems = new List<PaymentItem>();

    /// <summary>
    /// Starts as None, and the PayingMethod property replaces any None passed by a caller with this
    /// value.
    /// </summary>
    private PurchaseMethod m_payingMethod = PurchaseMethod.None;
    public PayPriority PaymentPriority;

    /// <summary>
    /// Callback for the purchase in progress. Update runs it once for a success report and then
    /// clears it, and Restore clears it so that restored products take the default-callback path.
    /// </summary>
    private System.Action m_buyCallback;
    private System.Action m_subscriptionCallback, m_subscriptionCancelCallback;
    /// <summary>
    /// Per-pay-index fallback that Update runs for a success report when no purchase callback is
    /// pending.
    /// </summary>
    private Dictionary<int, Action> m_defaultCallBackMap = new Dictionary<int, System.Action>();

    /// <summary>
    /// Set by Pay and read by OnBuyCoinPackageSuccess and PaymentSuccessStatistics, so these
    /// describe the last purchase started, not necessarily the product a report is about.
    /// </summary>
    private PaymentItem m_currentPayingItem;
    private PaymentSubItem m_currentPayingSubItem;
    /// <summary>
    /// Every change to this balance is copied to the DB key "Coins" and to LocalUser.Current.Coins.
    /// </summary>
    private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_coinCount = 0;

    /// <summary>
    /// Shows a short Android toast. The work is posted to the activity's UI thread through
    /// runOnUiThread because Android toasts must be created there, and the Java string is built
    /// inside that runnable.
    /// </summary>
    private void toastText(object str)
    {
        AndroidJavaClass UnityPlayer =new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity= UnityPlayer.GetStatic<AndroidJavaObject> ("currentActivity");
        AndroidJavaClass Toast = new AndroidJavaClass ("android.widget.Toast");
        AndroidJavaObject context = currentActivity.Call<AndroidJavaObject>("getApplicationContext");

        currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
        {
            AndroidJavaObject javaString = new AndroidJavaObject("java.lang.String", str.ToString());
            Toast.CallStatic<AndroidJavaObject>("makeText", context, javaString, Toast.GetStatic<int>("LENGTH_SHORT")).Call("show");
        }));
    }
    public void RenewSubscriptions()
    {
        m_payImplement.RenewSubscriptions();
    }

    /// <summary>
    /// Default method used whenever a caller passes PurchaseMethod.None, and the key used by the
    /// parameterless catalog lookups; the setter logs each change.
    /// </summary>
    public PurchaseMethod PayingMethod
    {
        get
        {
            return m_payingMethod;
        }
        set
        {
            m_payingMethod = value;
            Debug.Log("[Payment]-------------------------------------- PayingMethod = "+value);
        }
    }

    /// <summary>
    /// Prunes the catalog to the store's available products; productsMap maps a product ID to its
    /// display order. A matching variant gets its Order updated, a missing one is removed, and an
    /// item left with no variants is removed too. Removing from a collection invalidates its
    /// foreach, so each removal breaks out and the method recurses until a pass removes nothing.
    /// Example: for an item with variants A and B where only B is in the map, the first pass
    /// removes A and breaks, and the next pass sets B's Order.
    /// </summary>
    public void RefreshAvailableProducts(Dictionary<string,int> productsMap)
    {
        bool needFresh = false;
        foreach (var payitem in PaymentItems)
        {
            foreach (var subItem in payitem.SubItems)
            {
                int order = 0;
                if (!productsMap.TryGetValue(subItem.Value.ProductId, out order))
                {
                    payitem.SubItems.Remove(subItem.Key);
                    needFresh = true;
                    break;
                }else
                {
                    payitem.SubItems[subItem.Key].Order = order;
                }
            }
            // Checked even after an inner break, so an item whose last variant was just removed is
            // dropped in the same pass.
            if (payitem.SubItems.Count == 0)
            {
                PaymentItems.Remove(payitem);
                needFresh = true;
                break;
            }
        }
        if (needFresh)
            RefreshAvailableProducts(productsMap);
    }

    /// <summary>
    /// Loads the saved coin balance and creates the backend, then registers every catalog product
    /// with it before InitPayment. AddProductsToPayImplement runs only from here, so items need to
    /// be added through AddPaymentItem before Init for the backend to know them.
    /// </summary>
    public void Init()
    {
        m_coinCount = DB.GetInt("Coins");

        LocalUser.Current.Coins = (int)m_coinCount;
        m_payImplement = new IAPManager();

        AddProductsToPayImplement();
        if (m_payImplement != null && !DelayInit)
            m_payImplement.InitPayment();
    }

    /// <summary>
    /// Replaces each variant's configured price text with the backend's price for its product ID;
    /// an empty result keeps the configured text.
    /// </summary>
    public void OnInitSucceed()
    {
        foreach (PaymentItem payitem in PaymentItems)
        {
            foreach (PaymentSubItem item in payitem.SubItems.Values)
            {
                string itemPrice = m_payImplement.GetProductPrice(item.ProductId);
                if (itemPrice != string.Empty)
                    item.PriceStr = itemPrice;
            }
        }
    }

    void  AddProductsToPayImplement()
    {
        foreach (var payItem in PaymentItems)
        {
            foreach (var subItem in payItem.SubItems.Values)
            {
                m_payImplement.AddProduct(subItem.ProductId);
            }

        }
    }

    public PayImplement CurremtPayImplement
    {
        get
        {
            return m_payImplement;
        }
    }

    /// <summary>
    /// Adds one purchase-method variant under a pay index and creates the PaymentItem on first use.
    /// A None payType falls back to PayingMethod at call time. The item becomes a coin package when
    /// coins is positive, and a later call for the same index keeps the first call's name and
    /// CoinPackage flag. A second variant with the same method for one index throws, because
    /// AddPaymentSubItem uses Dictionary.Add. Returns the item, not the new variant.
    /// </summary>
    public PaymentManager.PaymentItem AddPaymentItem(int payindex, string itemName, string productId, string priceStr, float price, int coins, PurchaseMethod payType = PurchaseMethod.None)
    {
        if (payType == PurchaseMethod.None)
            payType = PayingMethod;
        PaymentItem item = null;
        for (int i = 0; i < PaymentItems.Count; i++)
        {
            if (PaymentItems[i].PayIndex == payindex)
                item = PaymentItems[i];
        }

        if (item == null)
        {
            PaymentItems.Add(new PaymentItem() { ItemName = itemName, PayIndex = payindex, CoinPackage = coins > 0 });
            item = PaymentItems[PaymentItems.Count - 1];
        }

        var subItem = item.AddPaymentSubItem(productId, priceStr, price, payType, coins);
        subItem.PayItem = item;

        return item;
    }

    /// <summary>
    /// Creates an item with no variants; showInStore becomes CoinPackage, which the coin-package
    /// queries filter on. Throws if the pay index is already present.
    /// </summary>
    public PaymentManager.PaymentItem AddPaymentItem(int payindex, string itemName, bool showInStore = false)
    {
        if (PaymentItems.Count(p => p.PayIndex == payindex) > 0)
            throw new Exception("duplicate payindex!");
        PaymentItems.Add(new PaymentItem() { ItemName = itemName, PayIndex = payindex, CoinPackage = showInStore });
        return PaymentItems[PaymentItems.Count - 1];
    }

    public PaymentItem GetPaymentItemByIndex(int payindex)
    {
        for (int i = 0; i < PaymentItems.Count; i++)
        {
            if (PaymentItems[i].PayIndex == payindex)
                return PaymentItems[i];
        }
        return null;
    }

    /// <summary>
    /// Exact, case-sensitive match on ItemName; the first hit wins.
    /// </summary>
    public PaymentItem GetPaymentItemByName(string name)
    {
        for (int i = 0; i < PaymentItems.Count; i++)
        {
            if (PaymentItems[i].ItemName.Equals(name))
                return PaymentItems[i];
        }
        return null;
    }

    /// <summary>
    /// Returns the variant for the current PayingMethod, or null when the index is unknown or has
    /// no variant for that method.
    /// </summary>
    public PaymentSubItem GetPaymentSubItem(int payindex)
    {
        return PaymentItems.Where(p => p.PayIndex == payindex && p.SubItems.ContainsKey(PayingMethod)).Select(p => p.SubItems[PayingMethod]).FirstOrDefault();
    }

    public PaymentSubItem GetPaymentSubItem(int payindex, PurchaseMethod payMethod)
    {
        var item = PaymentItems.FirstOrDefault(p => p.PayIndex == payindex);
        if (item == null)
            return null;
        if (item.SubItems.ContainsKey(payMethod))
            return item.SubItems[payMethod];
        return null;
    }

    /// <summary>
    /// Searches every item's variants and returns the first whose ProductId equals id. Update uses
    /// this to map a reported product back to the catalog when it is not the one Pay started.
    /// </summary>
    public PaymentSubItem GetPaymentItemProductID(string id)
    {
        foreach (var payitem in PaymentItems)
        {
            foreach (var subItem in payitem.SubItems)
            {
                if (subItem.Value.ProductId == id)
                {
                    return subItem.Value;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Starts backend initialization again, for example after DelayInit skipped it in Init; does
    /// nothing before Init has created the backend.
    /// </summary>
    public void Reconnect()
    {
        if (m_payImplement != null)
            m_payImplement.InitPayment();
    }

    /// <summary>
    /// Re-reads the stored balance, discarding the in-memory value, and republishes it to
    /// LocalUser.Current.
    /// </summary>
    public void ReloadCoins()
    {
        m_coinCount = DB.GetInt("Coins");
        LocalUser.Current.Coins = (int)m_coinCount;
    }

    /// <summary>
    /// Ignores counts below 1. Otherwise it plays the purchase sound when sound effects are on,
    /// adds to the balance, stores and saves DB, mirrors the balance to LocalUser and reports the
    /// amount to UserData.
    /// </summary>
    public void AddCoins(int count, bool bPlaySound = true)
    {
        Debug.Log("MyLog: PaymentManager_AddCoins count " + count);
        if (count < 1)
        {

            return;
        }

        if (GlobalVars.UseSFX && bPlaySound)
            AudioController.Play("Purchase");
        m_coinCount += count;
        DB.SetInt("Coins", m_coinCount);
        DB.Save();
        LocalUser.Current.Coins = m_coinCount;
        // Clears the low-coin timestamp that ConsumeCoins records below 100. Example: consuming 60
        // of 150 leaves 90 and stamps LowCoinsTime, and a later gain of 20 reaches 110 and deletes
        // it. A balance of exactly 100 neither sets nor clears it.
        if (m_coinCount > 100)
        {
            DB.DeleteKey("LowCoinsTime");
        }
        UserData.Singleton.AddCoins(count);
    }

    /// <summary>
    /// Returns true only when count is positive, the balance is not above the ceiling below, and
    /// the balance covers count. On success it deducts, adds count to TotalCostGold and mirrors the
    /// new balance; unlike AddCoins it does not call DB.Save.
    /// </summary>
    public bool ConsumeCoins(int count)
    {
        if (count <= 0)
            return false;
        // Balances above this ceiling are refused outright, with an error log when analytics is
        // enabled.
        if (m_coinCount > 100000000)
        {
            if (GameEnviroment.Instance.EnableGA)
                Debug.LogError("Coins Error!!!");
            return false;
        }
        if (m_coinCount >= count)//use_coins
        {
            UserData.Singleton.ConsumeCoins(count);
            m_coinCount -= count;
            LocalUser.Current.GameStatistics.TotalCostGold += count;
            DB.SetInt("Coins", m_coinCount);
            LocalUser.Current.Coins = m_coinCount;
            // Starts the low-coin timer only once; the key stays until AddCoins pushes the balance
            // above 100.
            if (m_coinCount < 100 &&
                !DB.HasKey("LowCoinsTime"))
            {
                DB.SetLong("LowCoinsTime",GlobalVars.TimeNow.Ticks);
            }
            
            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// Entry point for coin packages. It is blocked when the store is hidden or the payment SDK is
    /// not ready; otherwise it defaults the callback to OnBuyCoinPackageSuccess so the coins get
    /// granted, and forwards to Pay.
    /// </summary>
    public void BuyCoins(int index, PurchaseMethod payType = PurchaseMethod.None, System.Action callback = null)
    {
        if (GameEnviroment.Instance.HideStore == 1)
        {
            UIMessageBox.Show(Localization.Get("StoreHided"), issub: true, title: "UIMessageTitle");
            return;
        }

        if (InitPaymentSDKResult == false)
        {
            // After dismissal during a normal, challenge or riddle stage, the player goes to the
            // end-of-game window if the stage failed on a step limit with zero steps, and
            // otherwise play resumes. Outside those modes nothing follows.
            UIMessageBox.Show(Localization.Get("PaymentNotReady"), issub: true, func: delegate()
                {
                    if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal
                        || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge
                        || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
                        if (GameLogic.Singleton.PlayingStageData.StepLimit == 0 && GameLogic.Singleton.GetFailReason() == TGameFailReason.StepLimit)
                        {
                            BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIGameEnd>());
                        }
                        else
                        {
                            GameLogic.Singleton.ResumeGame();
                        }
                },
                title: "UIMessageTitle");
            return;
        }

        if (callback == null)
            callback = OnBuyCoinPackageSuccess;
        Pay(index, callback, payType);
    }

    /// <summary>
    /// Same gating as BuyCoins but with no default callback, so a null callback leaves Update to
    /// use m_defaultCallBackMap for the item's index.
    /// </summary>
    public void BuyItem(int index, Action callback = null, PurchaseMethod payType = PurchaseMethod.None)
    {
        if (GameEnviroment.Instance.HideStore == 1)
        {
            UIMessageBox.Show(Localization.Get("StoreHided"), issub: true, title: "UIMessageTitle");
            return;
        }

        if (InitPaymentSDKResult == false)
        {
            UIMessageBox.Show(Localization.Get("PaymentNotReady"), issub: true, func: delegate()
                {
                    if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal
                        || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge
                        || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
                        if (GameLogic.Singleton.PlayingStageData.StepLimit == 0 && GameLogic.Singleton.GetFailReason() == TGameFailReason.StepLimit)
                        {
                            BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIGameEnd>());
                        }
                        else
                        {
                            GameLogic.Singleton.ResumeGame();
                        }
                },
                title: "UIMessageTitle");
            return;
        }

        Pay(index, callback, payType);
    }

    /// <summary>
    /// Behaves exactly like BuyItem.
    /// </summary>
    public void BuyGiftBag(int index, Action callback = null, PurchaseMethod payType = PurchaseMethod.None)
    {
        if (GameEnviroment.Instance.HideStore == 1)
        {
            UIMessageBox.Show(Localization.Get("StoreHided"), issub: true, title: "UIMessageTitle");
            return;
        }

        if (InitPaymentSDKResult == false)
        {
            UIMessageBox.Show(Localization.Get("PaymentNotReady"), issub: true, func: delegate()
                {
                    if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal
                        || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge
                        || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
                        if (GameLogic.Singleton.PlayingStageData.StepLimit == 0 && GameLogic.Singleton.GetFailReason() == TGameFailReason.StepLimit)
                        {
                            BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIGameEnd>());
                        }
                        else
                        {
                            GameLogic.Singleton.ResumeGame();
                        }
                },
                title: "UIMessageTitle");
            return;
        }

        Pay(index, callback, payType);
    }

    /// <summary>
    /// Clears the pending callback before the restore request, so restored products reported back
    /// are not added to PurchaseInTotal and use the default callbacks.
    /// </summary>
    public void Restore()
    {
        m_buyCallback = null;
        m_payImplement.RestorePurchases();
    }

    /// <summary>
    /// OnUpdateSubscriptionDate calls both callbacks without null checks, so they need to be
    /// registered before subscription updates arrive.
    /// </summary>
    public void RegisterSubscriptionCallBack(System.Action sucCallBack, System.Action cancelCallBack)
    {
        Debug.Log("RegisterSubscriptionCallBack");
        m_subscriptionCallback = sucCallBack;
        m_subscriptionCancelCallback = cancelCallBack;
    }

    public bool CheckBook(int index, System.Action callback = null)
    {
        return false;
    }

    public void RegisterDefaultCallBack(int index,System.Action callback)
    {
    }

    /// <summary>
    /// Starts a purchase. If the backend's initialization failed, this only retries it and returns;
    /// while initialization is in progress it returns at once, so the caller must ask again later.
    /// Otherwise it records the item for index and the variant for payMethod (PayingMethod when
    /// None). It then stores the callback, shows a wait window for up to 60 seconds if the backend
    /// wants one, turns resume ads off, and passes the product ID and method to the backend.
    /// </summary>
    public void Pay(int index, Action callback = null, PurchaseMethod payMethod = PurchaseMethod.None)
    {

        if (m_payImplement != null && m_payImplement.GetInitState() == PayImplementState.InitFailue)
        {
            m_payImplement.InitPayment();
            return;
        }
        else if (m_payImplement != null && m_payImplement.GetInitState() == PayImplementState.Initing)
        {
            return;
        }

        m_currentPayingItem = GetPaymentItemByIndex(index);

        if (payMethod == PurchaseMethod.None)
            payMethod = PayingMethod;
        
        if (!m_currentPayingItem.SubItems.TryGetValue(payMethod,out m_currentPayingSubItem))
        {
            Debug.Log("PayingMethod " + payMethod + "  in " + m_currentPayingItem.ItemName+"  is not available!");
            if(m_currentPayingItem.SubItems.Count>0)
            {
                // Falls back to the first variant in dictionary order, which is not guaranteed and
                // is not based on Order; an item with no variants ends the call silently.
                m_currentPayingSubItem = m_currentPayingItem.SubItems.Values.FirstOrDefault();
                Debug.Log("Change to "+m_currentPayingSubItem.PayType.ToString());
            }
            else
            {
                return;
            }
            
        }

        Debug.Log("[Payment] index = " + index +  "  itemName = " + m_currentPayingItem.ItemName+"  payindex = " + m_currentPayingItem.PayIndex);
        m_buyCallback = callback;

        if (m_currentPayingItem == null)
            throw new Exception("Payment method =" + PayingMethod + " index=" + index + "  not found");

        if (GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent("WantToPurchase", m_currentPayingSubItem.Price);
        }

        if (m_payImplement.IsShowWaitUI())
            UIWindowManager.Singleton.GetUIWindow<UIWait>().StartWait(60f, Localization.Get("UIPayWait"));
        GlobalVars.Ads.SetResumeAdOff(true);
        m_payImplement.Purchase(m_currentPayingSubItem.ProductId, m_currentPayingSubItem.PayType, string.Empty);
    }

    /// <summary>
    /// Only queues the report, and granting happens in the next Update. Dictionary.Add throws if
    /// the same product is reported again before Update drains the queue.
    /// </summary>
    public void OnPurchased(string productID, string receipt = "")
    {
        m_purchaseSucceedList.Add(productID, receipt);
    }

    /// <summary>
    /// Closes the wait window and maps the dates to a callback. A cancel date in or after the fixed
    /// threshold year fires the cancel callback. Otherwise, a past expiry while GetVipDays is zero
    /// or more also fires it, and a negative GetVipDays fires the success callback as a new
    /// subscription. Returns false only when none of these applies.
    /// </summary>
    public bool OnUpdateSubscriptionDate(DateTime expiredDate, DateTime cancelDate)
    {
        Debug.Log("OnUpdateSubscriptionDate + ex=" + expiredDate + " cancel = " + cancelDate);
        UIWindowManager.Singleton.GetUIWindow<UIWait>().EndWait();
        if (cancelDate.Year >= 2017)//订阅手动取消
        {
            m_subscriptionCancelCallback();
            return true;
        }
        else if (expiredDate < DateTime.Now && LocalUser.Current.GetVipDays() > -1)//订阅已过期
        {
            m_subscriptionCancelCallback();
            return true;
        }else if (LocalUser.Current.GetVipDays() < 0)
        {
            //新订阅
            m_subscriptionCallback();
            return true;
        }


        return false;
    }

    /// <summary>
    /// Pending success reports mapping product ID to receipt, filled by OnPurchased and emptied by
    /// Update.
    /// </summary>
    private Dictionary<string, string> m_purchaseSucceedList = new Dictionary<string, string>();
    /// <summary>
    /// Closes the wait window and shows a failure message. The return-to-game step and the TryToBuy
    /// pay-score change run only when that message is dismissed.
    /// </summary>
    public void OnPurchaseFailed(string productID, string receipt = "")
    {
        UIWindowManager.Singleton.GetUIWindow<UIWait>().EndWait();
        UIMessageBox.Show(Localization.Get("PurchaseFailed"), issub: true, func: delegate()
        {
            if(GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal
                || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge
                || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
                if (GameLogic.Singleton.PlayingStageData.StepLimit == 0 && GameLogic.Singleton.GetFailReason() == TGameFailReason.StepLimit)
                {
                    GameState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIGameEnd>());
                }
                else
                {
                    GameLogic.Singleton.ResumeGame();
                }
            LocalUser.Current.ChangePayScore(PayScores.TryToBuy,0);
        },
            title: "UIMessageTitle");
    }

    /// <summary>
    /// Unlike OnPurchaseFailed, the return-to-game step and the TryToBuy score change run
    /// immediately, while the message is still showing.
    /// </summary>
    public void OnPurchaseCanceled()
    {
        UIWindowManager.Singleton.GetUIWindow<UIWait>().EndWait();
        UIMessageBox.Show(Localization.Get("PurchaseCancelled"), issub: true, title: "UIMessageTitle");
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal
            || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge
            || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            if (GameLogic.Singleton.PlayingStageData.StepLimit == 0 && GameLogic.Singleton.GetFailReason() == TGameFailReason.StepLimit)
            {
                GameState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIGameEnd>());
            }
            else
            {
                GameLogic.Singleton.ResumeGame();
            }
        LocalUser.Current.ChangePayScore(PayScores.TryToBuy,0);
    }

    /// <summary>
    /// Parameterless overload that fits System.Action, which lets BuyCoins use it as the default
    /// callback.
    /// </summary>
    public void OnBuyCoinPackageSuccess()
    {
        OnBuyCoinPackageSuccess(true);
    }

    /// <summary>
    /// Grants the current variant's coins. When extra-heart purchases are enabled, it raises the
    /// stored max heart count to the variant's AddMaxHeartCount if that is higher and never lowers
    /// it. It reads m_currentPayingSubItem, so it grants for the last purchase Pay started;
    /// isShowMessage only appears in the log line.
    /// </summary>
    public void OnBuyCoinPackageSuccess(bool isShowMessage)
    {
        Debug.Log("dev--PaymentManager--OnBuyCoinPackageSuccess:"+isShowMessage.ToString());
        CoinsEvent = "Store_Coins";
        AddCoins(m_currentPayingSubItem.GiveCoins);
        if (m_currentPayingSubItem.AddMaxHeartCount > 0)
        {
            if (GameEnviroment.Instance.PurchaseExtraHeart)
            {
                if (HeartManager.MaxHeartCount < m_currentPayingSubItem.AddMaxHeartCount)
                {
                    HeartManager.MaxHeartCount = m_currentPayingSubItem.AddMaxHeartCount;
                    DB.SetInt("MaxHeartCount", HeartManager.MaxHeartCount);

                }

            }
        }

        toastText("购买金币成功");
    }

    public PaymentItem GetCurrentPaymentItem()
    {
        return m_currentPayingItem;
    }

    public PaymentSubItem GetCurrentPaymentSubItem()
    {
        return m_currentPayingSubItem;
    }

    /// <summary>
    /// Drains queued success reports. Each report uses the current variant when the product IDs
    /// match, or a catalog lookup otherwise, and unknown products are skipped. After the statistics
    /// update, the pending callback runs once, following the price being added to PurchaseInTotal,
    /// persisted and sent to analytics, with ad removal granted once the total reaches
    /// PurchaseRemoveAds. With no pending callback, the item's default callback runs instead. Each
    /// report's exceptions are logged, so one bad report does not stop the rest.
    /// </summary>
    public void Update()
    {
        if (m_purchaseSucceedList.Count > 0)
        {
            UIWindowManager.Singleton.GetUIWindow<UIWait>().EndWait();
            foreach (var p in m_purchaseSucceedList)
            {
                try
                {
                    PaymentSubItem paymentitem;
                    if (m_currentPayingSubItem != null && m_currentPayingSubItem.ProductId == p.Key)
                    {
                        paymentitem = m_currentPayingSubItem;
                    }
                    else
                    {
                        paymentitem = GetPaymentItemProductID(p.Key);
                    }
                    if (paymentitem != null)
                    {
                        if (LocalUser.Current.GameStatistics != null)
                        {
                            LocalUser.Current.GameStatistics.HasPayment = true;
                            LocalUser.Current.GameStatistics.PayGetGolds(paymentitem.PayItem.PayIndex, paymentitem.GiveCoins);

                            if (paymentitem.Price > LocalUser.Current.GameStatistics.MaxPurchase)
                                LocalUser.Current.GameStatistics.MaxPurchase = paymentitem.Price;
                        }

                        if (m_buyCallback != null)
                        {
                            PurchaseInTotal += paymentitem.Price;
                            DB.SetFloat("PurchaseInTotal", PurchaseInTotal);
                            PaymentSuccessStatistics(p.Value);
                            if (PurchaseInTotal >= GameEnviroment.Instance.PurchaseRemoveAds)
                            {
                                GlobalVars.Ads.HasBuyRemoveAds = true;
                            }

                            m_buyCallback();
                            // Cleared after the first success, so any further reports in the same
                            // batch take the default-callback path.
                            m_buyCallback = null;
                        }
                        else
                        {
                            System.Action callback;
                            if (m_defaultCallBackMap.TryGetValue(paymentitem.PayItem.PayIndex, out callback))
                            {
                                callback();
                            }
                        }

                        LocalUser.Current.ChangePayScore(PayScores.Buy, (int)paymentitem.Price);
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError(ex.ToString());
                }
            }
            // Entries are removed only after all of them are handled; adding to the dictionary
            // while the loop runs would break its enumeration.
            m_purchaseSucceedList.Clear();
        }
    }


    /// <summary>
    /// Counts the payment in DB and, when analytics is enabled, sends a business event for the
    /// current item plus design and resource events. The type is CoinPack or GiftBag, taken from
    /// the item's CoinPackage flag. The amount is the price times 100 truncated to int, so a price
    /// of 2.5 becomes 250.
    /// </summary>
    private void PaymentSuccessStatistics(string receipt = "")
    {
        DB.SetInt("PaymentCount", (DB.GetInt("PaymentCount", 0) + 1));
        // Zero-pads to three digits, so 7 gives Stage007.
        string stage = String.Format("Stage{0:D3}", LocalUser.Current.StageAvailableCount);
        string type;
        if (m_currentPayingItem.CoinPackage)
            type = "CoinPack";
        else
            type = "GiftBag";

        if (GameEnviroment.Instance.EnableGA)
        {
            // A non-empty receipt must be JSON with a Payload field that is itself a JSON string
            // holding json and signature fields, which go to the Google Play business event. A
            // receipt without them throws, and Update's catch logs it.
            if (!string.IsNullOrEmpty(receipt))
            {
                Debug.Log("receipt = " + receipt);
                var rObj = Newtonsoft.Json.Linq.JObject.Parse(receipt);
                // A Facebook purchase is logged in USD only when the price exactly equals one of
                // the three listed values; other prices are not logged there.
                if (FB.IsInitialized)
                {
                    if (m_currentPayingSubItem.Price == 4.99f)
                    {
                        FB.LogPurchase( m_currentPayingSubItem.Price, "USD", null);
                    }
                    else if (m_currentPayingSubItem.Price == 9.99f)
                    {
                        FB.LogPurchase( m_currentPayingSubItem.Price, "USD", null);
                    }
                    else if (m_currentPayingSubItem.Price == 19.99f)
                    {
                        FB.LogPurchase( m_currentPayingSubItem.Price, "USD", null);
                    }
                }
                var payLoad = Newtonsoft.Json.Linq.JObject.Parse(rObj["Payload"].ToString());
                GameAnalytics.NewBusinessEventGooglePlay(GameEnviroment.Instance.Currency,
                                                    (int)(m_currentPayingSubItem.Price * 100), type,
                                                    m_currentPayingItem.ItemName, CartType,
                                                    payLoad["json"].ToString(), payLoad["signature"].ToString()
                );

            }
            else
            {
                GameAnalytics.NewBusinessEvent(GameEnviroment.Instance.Currency, (int)(m_currentPayingSubItem.Price * 100),
                    type, m_currentPayingItem.ItemName, CartType);
            }

            // Challenge purchases are tagged with challenge progress, and all others with the
            // stage string.
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
            {
                GA_Wrapper.AddDesignEvent("BuyCoins:Challenge" + ChallengeManager.CurrChallengeProgress, m_currentPayingSubItem.Price);
            }
            else
            {
                GA_Wrapper.AddDesignEvent("BuyCoins:" + stage, m_currentPayingSubItem.Price);
            }

            if (PurchaseInTotal < 0.01f)
            {
                GA_Wrapper.AddDesignEvent("FirstPay");
                GA_Wrapper.AddDesignEvent("FirstBuyPlayTime:" + m_currentPayingItem.ItemName, BaseApplication.BaseSingleton.GetPlayTime());
                GA_Wrapper.AddDesignEvent("FirstBuyStageCount:" + stage);
                if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
                {
                    GA_Wrapper.AddDesignEvent("Challenge:FirstPay");
                }
                GA_Wrapper.AddDesignEvent("TimeStage:FirstPay" + GlobalVars.ABTest);
            }
            GA_Wrapper.AddResourceEvent(GAResourceFlowType.Source, "Coins", m_currentPayingSubItem.GiveCoins,
                                           "Purchase", "goldPack");

            //如果是AB组付费的要多发送个付费组的事件
            GA_Wrapper.AddDesignEvent("TimeStage:Pay" + GlobalVars.ABTest);

        }
    }

    /// <summary>
    /// Skips indexes with no item and returns the item whose lowest variant Order is smallest. On a
    /// tie the earlier index wins, an item with no variants counts as 9999, and the result is null
    /// when no item exists.
    /// </summary>
    public PaymentItem GetMinOrderItem(PayIndex[] indexes)
    {
        List<PaymentItem> items = new List<PaymentItem>();
        for (int i = 0; i < indexes.Length; i++)
        {
            PaymentItem payitem = GetPaymentItemByIndex((int)indexes[i]);
            if (payitem != null)
                items.Add(payitem);
        }

        PaymentItem minItem = null;
        foreach (PaymentItem payitem in items)
        {
            if (minItem == null)
            {
                minItem = payitem;
                continue;
            }

            if (payitem.GetMinSubOrder() < minItem.GetMinSubOrder())
                minItem = payitem;
        }
        return minItem;
    }

    /// <summary>
    /// Same selection as the PayIndex[] overload, for plain int indexes.
    /// </summary>
    public PaymentItem GetMinOrderItem(List<int> indexes)
    {
        List<PaymentItem> items = new List<PaymentItem>();
        for (int i = 0; i < indexes.Count; i++)
        {
            PaymentItem payitem = GetPaymentItemByIndex(indexes[i]);
            if (payitem != null)
                items.Add(payitem);
        }

        PaymentItem minItem = null;
        foreach (PaymentItem payitem in items)
        {
            if (minItem == null)
            {
                minItem = payitem;
                continue;
            }

            if (payitem.GetMinSubOrder() < minItem.GetMinSubOrder())
                minItem = payitem;
        }
        return minItem;
    }


    /// <summary>
    /// 获取appstore上展示可售卖的所有金币包
    /// </summary>
    /// <returns>The shop store coins package.</returns>
    public List<PaymentSubItem> GetShopStoreCoinsPackage()
    {
        // Only coin-package items with a variant for the current PayingMethod contribute, in
        // catalog order.
        return PaymentItems.Where(p => p.CoinPackage).Where(p => p.SubItems.ContainsKey(PayingMethod)).Select(p => p.SubItems[PayingMethod]).ToList();
    }

    public List<PaymentSubItem> GetShopStoreCoinsPackage(PurchaseMethod method)
    {
        return PaymentItems.Where(p => p.CoinPackage).Where(p => p.SubItems.ContainsKey(method)).Select(p => p.SubItems[method]).ToList();
    }

    /// <summary>
    /// Returns the largest value of coins minus ten times the price (truncated), over coin packages
    /// for method, or 0 when there are none. Example: 600 coins at 4.99 gives 600 - 49 = 551.
    /// </summary>
    public int GetMaxGiveGold(PurchaseMethod method)
    {
        var payMethods = GetShopStoreCoinsPackage(method);
        if (payMethods.Count > 0)
           return payMethods.Max(p => p.GiveCoins-(int)(p.Price*10));
       return 0;
    }

    /// <summary>
    /// Counts coin-package items whether or not they have a variant for any method.
    /// </summary>
    public int GetShopStoreCoinsPackageCount()
    {
        return PaymentItems.Where(p => p.CoinPackage).Count();
    }

    /// <summary>
    /// One purchase-method variant of a PaymentItem, holding the backend product ID, display price
    /// text (replaced by OnInitSucceed), numeric price for analytics and totals, coins granted, and
    /// the Order set by RefreshAvailableProducts.
    /// </summary>
    public class PaymentSubItem
    {
        public string ProductId { get; set; }
        public string PriceStr { get; set; }
        public float Price { get; set; }
        public PurchaseMethod PayType { get; set; }

        public int GiveCoins { get; set; }

        public int Order { get; set; }

        public string SdkPayType { get; set; }

        /// <summary>
        /// Read by OnBuyCoinPackageSuccess; 0 leaves the heart limit untouched.
        /// </summary>
        public int AddMaxHeartCount = 0;

        /// <summary>
        /// Back-reference set by AddPaymentSubItem; Update reads its PayIndex for statistics and
        /// default callbacks.
        /// </summary>
        public PaymentItem PayItem;
    }

    public enum PaymentGiveType
    {
        Gold = 0,
        HeartLimit = 3,
    }

    /// <summary>
    /// Catalog entry for one pay index, holding at most one variant per PurchaseMethod.
    /// </summary>
    public class PaymentItem
    {
        public PaymentItem()
        {
            SubItems = new Dictionary<PurchaseMethod, PaymentSubItem>();
        }

        public int PayIndex { get; set; }
        public string ItemName { get; set; }

        public Dictionary<PurchaseMethod, PaymentSubItem> SubItems { get; set; }

        public bool CoinPackage { get; set; }


        public string adjustKey { get; set; }

        /// <summary>
        /// Throws ArgumentException if this item already has a variant for payType.
        /// </summary>
        public PaymentSubItem AddPaymentSubItem(string productId, string priceStr, float price, PurchaseMethod payType, int coins)
        {
            PaymentSubItem paymentSubItem = new PaymentSubItem();
            paymentSubItem.ProductId = productId;
            paymentSubItem.PriceStr = priceStr;
            paymentSubItem.Price = price;
            paymentSubItem.GiveCoins = coins;
            paymentSubItem.PayItem = this;
            paymentSubItem.PayType = payType;
            SubItems.Add(payType, paymentSubItem);

            return paymentSubItem;
        }

        /// <summary>
        /// Uses the indexer, so it throws KeyNotFoundException when the item lacks a variant for
        /// the current PayingMethod.
        /// </summary>
        public PaymentSubItem GetDefaultSubItem()
        {
            return SubItems[PaymentManager.GetInstance().PayingMethod];
        }

        /// <summary>
        /// Returns the variant with the smallest Order (the first one on ties), or null when the
        /// item has none.
        /// </summary>
        public PaymentSubItem GetMinOrderSubItem()
        {
            PaymentSubItem item = null;
            foreach (PaymentSubItem subItem in SubItems.Values)
            {
                if (item == null)
                {
                    item = subItem;
                    continue;
                }

                if (subItem.Order < item.Order)
                    item = subItem;
            }
            return item;
        }

        /// <summary>
        /// Returns 9999 for an item without variants, or when every Order is 9999 or more.
        /// </summary>
        public int GetMinSubOrder()
        {
            int order = 9999;
            foreach (PaymentSubItem subItem in SubItems.Values)
            {
                if (subItem.Order < order)
                    order = subItem.Order;
            }
            return order;
        }

    }

    /// <summary>
    /// Each construction replaces the shared instance, including the one GetInstance creates
    /// lazily.
    /// </summary>
    public PaymentManager()
    {
        m_instance = this;
    }

    public static PaymentManager GetInstance()
    {
        if (m_instance == null)
            new PaymentManager();
        return m_instance;

    }

    /// <summary>
    /// Running total of prices paid through purchase callbacks. Update persists it to DB and
    /// compares it with PurchaseRemoveAds.
    /// </summary>
    public static float PurchaseInTotal;
    /// <summary>
    /// Set to Store_Coins whenever a coin package is granted.
    /// </summary>
    public static string CoinsEvent = string.Empty;
}
