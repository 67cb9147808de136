/*
 * Shows collection entries two at a time on Page1 and Page2, and the left and right buttons step
 * through the pages. Reset must run before Refresh, because it loads m_datas and sets the page
 * back to 0. Page n shows entries 2n and 2n+1.
 */
using UnityEngine;

public class UIMissionCollectionBoard
{
    Transform m_trans;
    Transform m_page1;
    Transform m_page2;
    UIButton m_leftBtn;
    UIButton m_rightBtn;
    int m_pageId;
    CollectionManager.Collection[] m_datas;

    public UIMissionCollectionBoard(Transform trans)
    {
        m_trans = trans;
        m_page1 = trans.Find("Page1");
        m_page2 = trans.Find("Page2");
        m_leftBtn = trans.FindChild<UIButton>("LeftBtn");
        m_rightBtn = trans.FindChild<UIButton>("RightBtn");
        trans.AddChildComponentMouseClick("LeftBtn", OnLeftBtn);
        trans.AddChildComponentMouseClick("RightBtn", OnRightBtn);
    }

    public void Reset()
    {
        m_pageId = 0;
        m_datas = SingletonClass<CollectionManager>.Singleton.GetCollectionDatas();
    }

    public void SetActive(bool b)
    {
        m_trans.gameObject.SetActive(b);
    }

    public void Refresh()
    {
        if (m_pageId <= 0)
        {
            m_leftBtn.gameObject.SetActive(false);
        }
        else
        {
            m_leftBtn.gameObject.SetActive(true);
        }
        // The last page is (Length-1)/2. With 5 entries that is 2, so page 2 shows entry 4 and
        // hides Page2. With 0 entries, C# integer division gives 0, so the right button hides.
        if (m_pageId >= (m_datas.Length - 1) / 2)
        {
            m_rightBtn.gameObject.SetActive(false);
        }
        else
        {
            m_rightBtn.gameObject.SetActive(true);
        }
        RefreshPage(m_page1, m_pageId * 2);
        RefreshPage(m_page2, m_pageId * 2 + 1);
    }

    void RefreshPage(Transform page, int index)
    {
        // An index past the data hides that half instead of drawing it.
        if (index < 0 || index >= m_datas.Length)
        {
            page.gameObject.SetActive(false);
            return;
        }
        page.gameObject.SetActive(true);

        var tName = page.FindChild<UILabel>("Name");
        var tDesc = page.FindChild<UILabel>("Desc");
        var tImage = page.FindChild<UISprite>("CollectionImg");
        // The localization keys are the fixed prefixes with the entry's id appended.
        tDesc.text = Localization.Get("CollectionDesc" + m_datas[index].id);
        tName.text = Localization.Get("CollectionName" + m_datas[index].id);
        tImage.spriteName = m_datas[index].spriteName;
    }

    /// <summary>
    /// There is no bounds check here. Refresh hides this button on page 0 and the right button on
    /// the last page.
    /// </summary>
    void OnLeftBtn()
    {
        --m_pageId;
        Refresh();
        Util.PlaySound("Button");
    }

    void OnRightBtn()
    {
        ++m_pageId;
        Refresh();
        Util.PlaySound("Button");
    }
}
