/*
 * Lists the coin packages for sale as rows of coins and price, where a click on a row buys that
 * package. Show records the cart type, chooses the coin tab and pops the store up over the current
 * game state. Refresh runs on each show, and on a tab change while visible. Rows are copies of the
 * hidden CoinItem template that are kept and reused, with rows beyond the package count hidden.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The store: the coin packages on sale (PaymentManager's coin packages for the current way of
/// paying), one item each with its coins and price; a click buys it. Show records where the player
/// came from (PaymentManager.CartType, reported with the purchase) and opens it over the current
/// pop-up.
/// </summary>
public class UIStore : UIWindow
{
    public enum StoreTab
    {
        COIN
    }

    private StoreTab m_tab = StoreTab.COIN;
    private Transform m_coinItem;
    private List<Transform> m_coinItems = new List<Transform>();

    public override void OnCreate()
    {
        base.OnCreate();
        m_coinItem = GetChildComponent<Transform>("CoinItem");
        m_coinItem.gameObject.SetActive(false);
        AddChildComponentMouseClick("CloseBtn", OnBackKey);
    }

    public static void Show(string from)
    {
        PaymentManager.GetInstance().CartType = from;
        UIStore store = UIWindowManager.Singleton.GetUIWindow<UIStore>();
        store.SetTab(StoreTab.COIN);
        BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(store);
    }

    public void SetTab(StoreTab tab)
    {
        m_tab = tab;
        if (Visible)
        {
            Refresh();
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        Refresh();
    }

    private void Refresh()
    {
        // Any tab other than COIN yields an empty list, so every row hides.
        List<PaymentManager.PaymentSubItem> packages = m_tab == StoreTab.COIN ? PaymentManager.GetInstance().GetShopStoreCoinsPackage() : new List<PaymentManager.PaymentSubItem>();
        for (int i = 0; i < packages.Count; i++)
        {
            if (m_coinItems.Count <= i)
            {
                Transform item = Util.CopyObject(m_coinItem.gameObject, m_coinItem.parent).transform;
                // Rows stack 110 units below the template, so the row at i = 2 sits at the
                // template's y minus 220.
                item.LocalPositionY(m_coinItem.localPosition.y - i * 110);
                m_coinItems.Add(item);
            }
            Transform trans = m_coinItems[i];
            // A fresh local for each row, so each click handler buys its own row's package.
            PaymentManager.PaymentSubItem package = packages[i];
            trans.gameObject.SetActive(true);
            trans.FindChild<UILabel>("CoinNum").text = package.GiveCoins.ToString();
            trans.FindChild<UILabel>("Price").text = package.PriceStr;
            UIButton button = trans.GetComponent<UIButton>();
            if (button != null)
            {
                // Drops the click set by an earlier refresh, so the row buys only the package it
                // now shows.
                button.onClick.Clear();
            }
            trans.gameObject.AddChildComponentMouseClick(() =>
            {
                PaymentManager.GetInstance().BuyCoins(package.PayItem.PayIndex, package.PayType);
            });
        }
        for (int i = packages.Count; i < m_coinItems.Count; i++)
        {
            m_coinItems[i].gameObject.SetActive(false);
        }
    }
}
