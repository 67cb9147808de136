/*
 * Previews the variants of a building group and applies the chosen one. Pop opens it as a popup
 * with close button and price board, Show opens it directly without them; both store the building
 * and callback that OnShow reads. OnShow clones one item per variant, loads hidden previews for
 * the other slots and selects the saved or first variant. OnConfirm applies a new choice through
 * BuildingManager, OnHide destroys the extra previews and OnHideEffectPlayOver clears items and
 * state for the next opening.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIChangeBuilding : UIWindow
{
    private Transform m_introBoard = null;
    /// <summary>
    /// Hidden template cloned once per variant by CreateItem.
    /// </summary>
    private Transform m_item = null;
    private UIButton m_btnClose = null;
    private UISprite m_unlockPayType = null;
    private UILabel m_unlockPayNum = null;
    private UILabel m_buildingName = null;
    private UILabel m_introPurchased = null;

    private Building m_buildingComponent = null;
    /// <summary>
    /// Preview buildings indexed by variant; the slot of the saved selection holds
    /// m_buildingComponent itself.
    /// </summary>
    private Building[] m_buildingGroup = null;
    private Action m_callback = null;
    
    List<Transform> m_items = new List<Transform>();
    List<Transform> m_sel = new List<Transform>();

    private int m_selIndex = 0;
    
    /// <summary>
    /// Set when OnConfirm opens the store, so the next OnHideEffectPlayOver keeps m_callback once.
    /// </summary>
    private bool m_isKeepCallback = false;

    /// <summary>
    /// True when opened by Show; OnBackKey then hides the window itself instead of closing a popup.
    /// </summary>
    private bool m_isShow = false;

    public override void OnCreate()
    {
        base.OnCreate();

        m_btnClose = AddButtonClick("CloseBtn", OnBackKey);
        AddButtonClick("ConfirmBtn", OnConfirm);
        m_item = GetChildComponent<Transform>("Item");
        m_introBoard = GetChildComponent<Transform>("IntroBoard");
        m_unlockPayType = m_introBoard.FindChild<UISprite>("Icon");
        m_unlockPayNum = m_introBoard.FindChild<UILabel>("PayNum");
        m_introPurchased = m_introBoard.FindChild<UILabel>("Purchased");
        m_buildingName = m_introBoard.FindChild<UILabel>("Name");
        
        m_item.gameObject.SetActive(false);
    }

    public override void OnShow()
    {
        base.OnShow();
        // The close button is active only in Pop mode, so resources appear only there.
        if (m_btnClose.gameObject.activeSelf)
        {
            SingletonClass<HudManager>.Instance.ShowRes();
        }
        var bg = SingletonClass<BuildingManager>.Singleton.BuildingGroups[m_buildingComponent.buildingGroup];
        for (int i = 0; i < bg.buildingCount; i++)
        {
            // CreateItem appends and then reads m_items[i], so both lists must be empty on entry;
            // OnHideEffectPlayOver empties them.
            CreateItem(i);
            m_items[i].gameObject.SetActive(true);
            UISprite icon = m_items[i].FindChild<UISprite>("Icon");
            icon.spriteName = bg.name + (i + 1);
            icon.MakePixelPerfect();
        }
        for (int i = bg.buildingCount; i < m_items.Count; i++)
        {
            m_items[i].gameObject.SetActive(false);
        }

        // Centers items 100 apart: 3 variants give -150 + 50 = -100, so x = -100, 0, 100.
        int offsetX = -bg.buildingCount * 100 / 2 + 50;
        for (int i = 0; i < bg.buildingCount; i++)
        {
            m_items[i].LocalPositionX(offsetX + i * 100);
            m_sel[i].gameObject.SetActive(false);
        }
        m_buildingGroup = new Building[bg.buildingCount];

        m_selIndex = SingletonClass<BuildingManager>.Singleton.GroupSelect[m_buildingComponent.buildingGroup];//进入界面前已经选中的Building
        // A negative value means nothing is saved, and the original building is then not placed in
        // the array.
        if(m_selIndex>=0)
            m_buildingGroup[m_selIndex] = m_buildingComponent;

        for (int i = 0; i < m_buildingGroup.Length; i++)
        {
            if (m_buildingGroup[i] == null)
            {

                GameObject go = Util.LoadBuildingPrefab(bg.name, i, m_buildingComponent.gameObject);
                m_buildingGroup[i] = go.GetComponent<Building>();

                m_buildingGroup[i].SortImmediately();
                m_buildingGroup[i].SetActive(false);
            }
        }

        if (m_selIndex < 0)
        {
            m_selIndex = 0;
            OnItemClick(0);//进入界面前没有选中Building，则自动选中第一个building
            // The original is not in m_buildingGroup in this case, so OnHide reactivates it but
            // never destroys it.
            m_buildingComponent.SetActive(false);

        }
        
        m_sel[m_selIndex].gameObject.SetActive(true);
        
        RefreshSelectItem(m_selIndex);
    }

    public override void OnBackKey()
    {
        if (m_isShow)
        {
            HideWindow(true);
            m_isShow = false;
        }
        else
        {
            CastleApplication.Singleton.mCurGameState.ClosePopUpWindow(true, false);
        }
    }

    public override void OnHide()
    {
        base.OnHide();
        // Reactivates the building that is current at hide time, which after a confirmed change is
        // the new variant.
        m_buildingComponent.SetActive(true);
        for (int i = 0; i < m_buildingGroup.Length;++i)
        {
            if (m_buildingGroup[i] != null && m_buildingGroup[i] != m_buildingComponent)
            {
                m_buildingGroup[i].Destroy();
                m_buildingGroup[i] = null;
            }
        }

    }

    public override void OnHideEffectPlayOver()
    {
        base.OnHideEffectPlayOver();
        for (int i = 0; i < m_items.Count; i++)
        {
            GameObject.Destroy(m_items[i].gameObject);
        }
        m_items.Clear();
        m_sel.Clear();
        // Drops the callback unless the store was opened, then resets the flag so it holds for one
        // hide only.
        if (!m_isKeepCallback)
            m_callback = null;
        m_isKeepCallback = false;
        m_buildingGroup = null;
        
    }

    public static void Pop(Building buildingComponent, Action cb)
    {
        
        UIChangeBuilding window = UIWindowManager.Singleton.GetUIWindow<UIChangeBuilding>();
        // Pop and Show must run before OnShow, which reads m_buildingComponent and the close
        // button state.
        window.m_btnClose.gameObject.SetActive(true);
        window.m_buildingComponent = buildingComponent;
        window.m_callback = cb;
        window.m_introBoard.gameObject.SetActive(true);
        LoginState.Instance.PopUpWindow(window);
    }

    public static void Show(Building buildingComponent, Action cb)
    {
        UIChangeBuilding window = UIWindowManager.Singleton.GetUIWindow<UIChangeBuilding>();
        window.m_btnClose.gameObject.SetActive(false);
        window.m_buildingComponent = buildingComponent;
        window.m_callback = cb;
        window.m_introBoard.gameObject.SetActive(false);
        window.m_isShow = true;
        window.ShowWindow();
    }

    void CreateItem(int i)
    {
        m_items.Add(Util.CopyObject(m_item.gameObject, m_item.parent).transform);
        m_sel.Add(m_items[i].Find("Select"));
        // The closure captures the parameter i, so each item reports its own index.
        m_items[i].gameObject.AddChildComponentMouseClick(() =>
        {
            OnItemClick(i);
        });
    }

    private void OnConfirm()
    {
        // A choice equal to the saved selection just closes and runs the callback.
        if (m_selIndex != SingletonClass<BuildingManager>.Singleton.GroupSelect[m_buildingComponent.buildingGroup])
        {
            bool hasEnough = false;
            
            // ChangeBuilding returns whether the change was applied and can set hasEnough through
            // the ref.
            if (SingletonClass<BuildingManager>.Singleton.ChangeBuilding(m_buildingComponent.buildingGroup, m_selIndex, ref hasEnough))
            {
                // Reassigning before OnBackKey makes OnHide keep and reactivate the chosen
                // variant.
                m_buildingComponent = m_buildingGroup[m_selIndex];
                SingletonClass<BuildingManager>.Singleton.BuildingGroups[m_buildingComponent.buildingGroup].buidingComponent = m_buildingComponent;

                // Captured before OnBackKey, since hiding can null m_callback in
                // OnHideEffectPlayOver.
                Action cb = m_callback;
                OnBackKey();

                if (!m_btnClose.gameObject.activeSelf)
                {
                    SingletonClass<HudManager>.Instance.HideAllItem();
                }

                m_buildingComponent.Unlock(null);
                if (cb != null)
                {
                    cb();
                }
                else
                {
                    // Without a callback, this method saves building data and uploads user data
                    // itself.
                    SingletonClass<BuildingManager>.Singleton.SaveData();
                    SingletonClass<UserData>.Singleton.UploadUserData();
                }

            }
            // Checked whether or not the change succeeded; when set, the store opens and
            // m_callback survives the coming hide.
            if (hasEnough)
            {
                m_isKeepCallback = true;
                UIStore.Show("ChangeBuilding");
                return;
            }
        }
        else
        {
            OnBackKey();
            Action cb = m_callback;
            if (cb != null)
                cb();
        }
    }

    private void OnItemClick(int index)
    {
        Util.PlaySound("Button");
        m_selIndex = index;
        for (int i = 0; i < m_buildingGroup.Length; i++)
        {
            if (i == index)
            {
                // Only the clicked slot is shown and plays the change animation; the others are
                // hidden if loaded.
                m_sel[i].gameObject.SetActive(true);
                m_buildingGroup[i].SetActive(true);
                m_buildingGroup[i].PlayChangeBuildingAnim ();
            }
            else
            {
                if (m_buildingGroup[i] != null)
                {
                    m_buildingGroup[i].SetActive(false);
                }
                m_sel[i].gameObject.SetActive(false);
            }
        }

        RefreshSelectItem(index);
    }

    void RefreshSelectItem(int index)
    {
        m_introBoard.LocalPositionX(m_items[index].localPosition.x);
        var bg = SingletonClass<BuildingManager>.Singleton.BuildingGroups[m_buildingComponent.buildingGroup];
        // Name and price come from the group, so every variant shows the same ones; only the
        // Purchased state depends on index.
        m_buildingName.text = Localization.Get("BuildingName" +bg.id);
        
        m_introPurchased.gameObject.SetActive(false);
        m_unlockPayNum.gameObject.SetActive(false);
        m_unlockPayType.gameObject.SetActive(false);
        // No pay entry means every variant shows Free.
        if (bg.pay == null)
        {
            m_introPurchased.gameObject.SetActive(true);
            m_introPurchased.text = Localization.Get("Free");
        }
        else
        {
            if (SingletonClass<BuildingManager>.Singleton.IsBuildingUnlock(m_buildingComponent.buildingGroup, index))
            {
                m_introPurchased.gameObject.SetActive(true);
                m_introPurchased.text = Localization.Get("Purchased");
            }
            else
            {
                m_unlockPayType.gameObject.SetActive(true);
                m_unlockPayNum.gameObject.SetActive(true);
                // Gold shows Coin and Star shows Star; other types keep the previous icon name.
                if (bg.pay.Type == GameRewardType.Gold)
                    m_unlockPayType.spriteName = "Coin";
                if (bg.pay.Type == GameRewardType.Star)
                    m_unlockPayType.spriteName = "Star";
                m_unlockPayNum.text = bg.pay.Value.ToString();
            }
        }


    }
}
