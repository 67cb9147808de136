using System;
using UnityEngine;

/// <summary>
/// Asks for a name: the player's (changed through the cloud login) or the cat's. Show opens it in
/// a story, where it must be answered, and runs the callback once the name is taken; Pop opens it
/// from the settings, with a close button when asked.
/// </summary>
public class UIChangeName : UIWindow
{
    private UIInput m_input;
    private Transform m_closeBtn;
    private bool m_isPetName;
    private Action m_callback;

    public override void OnCreate()
    {
        base.OnCreate();
        m_input = GetChildComponent<UIInput>("NameInput");
        m_closeBtn = AddChildComponentMouseClick("CloseBtn", OnBackKey);
        AddChildComponentMouseClick("ConfirmBtn", OnConfirm);
    }

    public static void Show(Action callback, bool isChangePetName = false)
    {
        UIChangeName window = Open(false, isChangePetName);
        window.m_callback = callback;
    }

    public static void Pop(bool canClose)
    {
        Open(canClose, false);
    }

    private static UIChangeName Open(bool canClose, bool isPetName)
    {
        UIChangeName window = UIWindowManager.Singleton.GetUIWindow<UIChangeName>();
        window.m_isPetName = isPetName;
        window.m_callback = null;
        window.m_closeBtn.gameObject.SetActive(canClose);
        window.m_input.value = isPetName ? LocalUser.Current.CatName : LocalUser.Current.GetDisplayName();
        BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(window);
        return window;
    }

    /// <summary>
    /// Only the close button closes it; the back key does nothing while it must be answered.
    /// </summary>
    public override void OnBackKey()
    {
        if (m_closeBtn.gameObject.activeSelf)
        {
            base.OnBackKey();
        }
    }

    /// <summary>
    /// An empty name or one with a filtered word is refused; so is a player's name that the cloud
    /// login does not take. A player's name taken goes up with the user's data when logged in.
    /// </summary>
    private void OnConfirm()
    {
        string name = m_input.value == null ? string.Empty : m_input.value.Trim();
        if (string.IsNullOrEmpty(name))
        {
            return;
        }
        if (FilterWord.Instance != null && !FilterWord.Instance.IsIllegal(name))
        {
            UIMessageBox.Show(Localization.Get("NameIllegal"));
            return;
        }
        if (m_isPetName)
        {
            SingletonClass<StoryManager>.Singleton.CatName = name;
        }
        else if (!CloudLoginManager.Instance.ChangeName(name))
        {
            UIMessageBox.Show(Localization.Get("ChangeNameFailed"));
            return;
        }
        else
        {
            UserData.Singleton.UploadUserData();
        }

        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        Action callback = m_callback;
        m_callback = null;
        if (callback != null)
        {
            callback();
        }
    }
}
