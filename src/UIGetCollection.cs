/*
 * Shows a newly earned collectible and, when its get button is pressed, flies the image to the HUD
 * mission button before granting it. It must be opened through Show so that m_id and the callback
 * are set before OnShow reads them. The collectible is added, the window hidden and the callback
 * run only after the fly animation ends.
 */
using UnityEngine;

public class UIGetCollection : UIWindow
{
    Transform m_body;
    UISprite m_collectImg;
    UILabel m_desc;
    UILabel m_title;
    UIButton m_getBtn;
    System.Action m_cb;
    int m_id;
    public override void OnCreate()
    {
        base.OnCreate();
        m_collectImg = GetChildComponent<UISprite>("CollectionImg");
        m_desc = GetChildComponent<UILabel>("Desc");
        m_title = GetChildComponent<UILabel>("Title");
        m_body = GetChildComponent<Transform>("Body");
        m_getBtn = AddButtonClick("GetBtn", OnGetBtn);
    }
    public override void OnShow()
    {
        base.OnShow();
        // Title and description come from localization keys built from the id, e.g.
        // CollectionName3 for id 3.
        CollectionManager.Collection cc = SingletonClass<CollectionManager>.Singleton.GetCollectionData(m_id);
        m_desc.text = Localization.Get("CollectionDesc" + m_id);
        m_title.text = Localization.Get("CollectionName" + m_id);
        m_collectImg.spriteName = cc.spriteName;
        m_body.gameObject.SetActive(true);
        m_getBtn.isEnabled = true;
    }
    /// <summary>
    /// Back acts as the get button, so the collectible is still granted and the fly animation runs;
    /// once the button is pressed, back does nothing.
    /// </summary>
    public override void OnBackKey()
    {
        if (m_getBtn.isEnabled)
        {
            OnGetBtn();
        }
    }
    /// <summary>
    /// Stores the id and callback on the shared window instance before showing it, replacing any
    /// earlier callback.
    /// </summary>
    public static void Show(int id, System.Action callback)
    {
        UIGetCollection w = UIWindowManager.Singleton.GetUIWindow<UIGetCollection>();
        w.m_id = id;
        w.m_cb = callback;
        w.ShowWindow();
    }

    void OnGetBtn()
    {
        // Disabling the button first blocks repeated presses and a repeat through the back key.
        m_getBtn.isEnabled = false;
        SingletonClass<HudManager>.Instance.ShowMissionBtn();
        // After 0.5 seconds the body is hidden and a fly effect using the same sprite tweens from
        // the image to the mission button; when it finishes the effect is destroyed and GetAnimEnd
        // runs 0.5 seconds later.
        Timer.AddDelayFunc(0.5f, () =>
            {
                Util.PlaySound("35GetCollection");
                m_body.gameObject.SetActive(false);
                GameObject obj = Util.LoadPrefabAtParent("Effects/GetCollection", this.mUIObject.transform);
                FlyImage fi = obj.GetComponent<FlyImage>();
                fi.sprite.spriteName = m_collectImg.spriteName;

                EventDelegate.Set(fi.tp.onFinished, () =>
                    {
                        Destroy(obj);
                        Timer.AddDelayFunc(0.5f, GetAnimEnd);
                    });
                fi.SetTp(m_collectImg.transform, SingletonClass<HudManager>.Instance.GetMissionBtnTrans());
            });
    }
    void GetAnimEnd()
    {
        SingletonClass<HudManager>.Instance.HideMissionBtn();
        SingletonClass<CollectionManager>.Singleton.AddCollection(m_id);
        HideWindow(true);
        if (m_cb != null)
        {
            m_cb();
        }
        // Cleared so one Show cannot fire its callback twice.
        m_cb = null;
    }
}
