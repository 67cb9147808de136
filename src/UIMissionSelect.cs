/*
 * Shows a multiple-choice question for a castle mission and records the player's pick. Show stores
 * the mission on the reused window before popping it up, so OnShow can look up the question data
 * by the mission id. OnCreate must already have cached both answer layouts (three or four rows)
 * and wired each row's button to OnSel with its row index. OnShow activates the layout that
 * matches the answer count and paints each row through RefreshAnswer. OnSel submits the choice to
 * SelectMission, marks the row, locks the buttons and closes the pop-ups. It then either adds the
 * mission to the board's finished set or deducts its star cost.
 */
using Puzzle;
using System.Linq;
using UnityEngine;


public class UIMissionSelect : UIDialogScale
{
    UISprite m_questionImg;
    UILabel m_title;
    Transform m_answers3;
    Transform m_answers4;
    /// <summary>
    /// Row transforms and buttons of one layout share the index i, which OnSel later receives as
    /// the answer index.
    /// </summary>
    Transform[] m_answers3Items = new Transform[3];
    Transform[] m_answers4Items = new Transform[4];
    /// <summary>
    /// These point at whichever layout OnShow chose, and OnSel indexes into them, so OnShow must
    /// run before any answer button is clicked.
    /// </summary>
    Transform[] m_answerItems;
    UIButton[] m_answersButton3 = new UIButton[3];
    UIButton[] m_answersButton4 = new UIButton[4];
    UIButton[] m_answerButtons;

    bool m_selCorrect;
    SelectMission.Data m_data;
    /// <summary>
    /// Set by Show before the window appears; OnShow, RefreshAnswer and OnSel read its id.
    /// </summary>
    CastleMissionManager.Mission m_missionData;
    UIDialogBase m_uiBase;

    public override void OnCreate()
    {
        base.OnCreate();

        m_questionImg = GetChildComponent<UISprite>("QuestionImg");
        m_title = GetChildComponent<UILabel>("Title");

        Transform ansTransform = GetChildComponent<Transform>("Answer");
        m_answers3 = ansTransform.Find("3A");
        m_answers4 = ansTransform.Find("4A");

        for (int i = 0; i < 3; ++i)
        {
            m_answers3Items[i] = m_answers3.GetChild(i);
            // The index is captured in the closure, so row i always reports answer i to OnSel.
            m_answersButton3[i] = AddAnswerBtnCb(m_answers3Items[i], i);
        }

        for (int i = 0; i < 4; ++i)
        {
            m_answers4Items[i] = m_answers4.GetChild(i);
            m_answersButton4[i] = AddAnswerBtnCb(m_answers4Items[i], i);
        }

        AddChildComponentMouseClick("CloseBtn", OnBackKey);
    }

    public override void OnShow()
    {
        base.OnShow();

        // The question data is looked up again on each show from the mission id that Show stored.
        m_data = SingletonClass<SelectMission>.Singleton.Get(m_missionData.id);

        m_questionImg.spriteName = m_data.image;
        m_title.text = Localization.Get(m_data.title);

        // Both layouts are hidden first, then only the one whose row count equals the answer count
        // is activated; with three answers the 3A rows and buttons become the active set.
        m_answers3.gameObject.SetActive(false);
        m_answers4.gameObject.SetActive(false);

        m_answerItems = null;
        m_answerButtons = null;
        if (m_data.answers.Count == 3)
        {
            m_answerItems = m_answers3Items;
            m_answers3.gameObject.SetActive(true);
            m_answerButtons = m_answersButton3;
        }
        if (m_data.answers.Count == 4)
        {
            m_answerItems = m_answers4Items;
            m_answers4.gameObject.SetActive(true);
            m_answerButtons = m_answersButton4;
        }

        for (int i = 0; i < m_data.answers.Count; ++i)
        {
            RefreshAnswer(m_answerItems[i], i);
        }
        for (int i = 0; i < m_answerButtons.Length; ++i)
        {
            // Buttons are re-enabled here because OnSel disables them after a pick, and a reopened
            // window would otherwise accept no input.
            m_answerButtons[i].enabled = true;
        }

        UIDialogBase.DialogInfo info = new UIDialogBase.DialogInfo();
        info.head = "DialogHeadDaubtNoSign";
        info.isLeft = true;
        info.dialog = Localization.Get(m_data.dialog);
        info.name = Localization.Get("Rita");
        // The companion speaker dialog is kept so that OnHide can close it together with this
        // window.
        m_uiBase = UIDialogBase.SetInfo(info);
        m_uiBase.ShowWindow();

    }

    public override void OnHide()
    {
        base.OnHide();

        m_uiBase.HideWindow(true);
    }

    public static void Show(CastleMissionManager.Mission missionData)
    {
        UIMissionSelect window = UIWindowManager.Singleton.GetUIWindow<UIMissionSelect>();
        // The window object is reused, so the mission must be assigned before PopUpSubWindow shows
        // it and OnShow reads it.
        window.m_missionData = missionData;

        CastleApplication.Singleton.mCurGameState.PopUpSubWindow(window);
    }

    UIButton AddAnswerBtnCb(Transform trans, int index)
    {
        UIButton btn = UI_Extensions.FindChild<UIButton>(trans, "SelBtn");
        UIToolkits.AddChildComponentMouseClick(btn.gameObject, () => OnSel(index));
        return btn;
    }

    /// <summary>
    /// Puts one answer row into one of three states. It is wrong when SelectMission already records
    /// that index as selected for this mission, or when wrong is passed; it is correct when correct
    /// is passed; otherwise it stays selectable. Only the selectable state keeps SelBtn active, and
    /// it uses its own title colour.
    /// </summary>
    void RefreshAnswer(Transform trans, int index, bool correct = false, bool wrong = false)
    {
        UILabel title = UI_Extensions.FindChild<UILabel>(trans, "Content");
        Transform correctTrans = trans.Find("CorrectBG");
        Transform wrongTrans = trans.Find("WrongBG");
        Transform selTrans = trans.Find("SelBtn");

        title.text = Localization.Get(m_data.answers[index]);
        if (SingletonClass<SelectMission>.Singleton.IsSelected(m_missionData.id, index) || wrong)
        {
            wrongTrans.gameObject.SetActive(true);
            correctTrans.gameObject.SetActive(false);
            selTrans.gameObject.SetActive(false);
            title.color = NGUIMath.HexToColor(0x7D4412FFu);
        }
        else if (correct)
        {
            wrongTrans.gameObject.SetActive(false);
            correctTrans.gameObject.SetActive(true);
            selTrans.gameObject.SetActive(false);
            title.color = NGUIMath.HexToColor(0x7D4412FFu);
        }
        else
        {
            wrongTrans.gameObject.SetActive(false);
            correctTrans.gameObject.SetActive(false);
            selTrans.gameObject.SetActive(true);
            title.color = NGUIMath.HexToColor(0xB9725AFFu);
        }
    }

    void OnSel(int index)
    {
        // Select receives the current chapter, the mission id and the row index and returns
        // whether that row is right; the result sets the row's state and the outcome below.
        m_selCorrect = SingletonClass<SelectMission>.Singleton.Select(SingletonClass<CastleMissionManager>.Singleton.CurrentChapter, m_missionData.id, index);
        RefreshAnswer(m_answerItems[index], index, m_selCorrect, !m_selCorrect);
        // All buttons are disabled so that only one answer can be submitted per showing.
        for (int i = 0; i < m_answerButtons.Length; ++i)
        {
            m_answerButtons[i].enabled = false;
        }

        LoginState.Instance.CloseAllPopUpWindow();
        if (m_selCorrect)
        {
            UIMissionMissionBoard.finishedMissions.Add(m_missionData.id);
            return;
        }
        else
        {
            UIMissionMissionBoard.missionSelectWrong = true;
            // A wrong answer costs the mission's star value, clamped so the total never drops
            // below zero; with 2 stars and a cost of 5 the balance ends at 0.
            SingletonClass<UserData>.Singleton.Star -= m_missionData.star;
            if (SingletonClass<UserData>.Singleton.Star < 0)
            {
                SingletonClass<UserData>.Singleton.Star = 0;
            }
        }
    }
}
