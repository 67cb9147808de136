/*
 * Plays a story-image sequence and then a dialog. Show builds a DialogInfo, registers it through
 * UIDialogBase.SetInfo, loads textures from Resources "Image/" and shows the window. OnShow fades
 * the finish image in on the image board. When the fade ends, ImagePlayEnd swaps the board for the
 * dialog image and shows the dialog window. Closing the dialog hides both windows through OnClose.
 */
using UnityEngine;

public class UIMemory : UIDialogScale
{
	private UITexture m_image;
	private Transform m_imageBoard;
	private Transform m_dialogImageTrans;
	private UITexture m_imageFinish;
	private UITexture m_imageBlack;
	UIDialogBase m_uiBase;

	public override void OnCreate()
	{
		base.OnCreate();
		m_imageBoard = GetChildComponent<Transform>("ImageBoard");
		m_dialogImageTrans = GetChildComponent<Transform>("DialogImage");
		m_image = GetChildComponent<UITexture>("Image");
		m_imageBlack = m_imageBoard.FindChild<UITexture>("ImageBlack");
		m_imageFinish = m_imageBoard.FindChild<UITexture>("ImageFinish");
		// The close button goes to OnBackKey, which does nothing, so closing happens only through
		// the dialog's closeWinAction.
		AddChildComponentMouseClick("CloseBtn", OnBackKey);
	}

	public override void OnBackKey()
	{
		// do nothing
	}

	public override void OnShow()
	{
		base.OnShow();
		HudManager.Instance.HideAllItem();
		m_imageBoard.gameObject.SetActive(true);
		m_dialogImageTrans.gameObject.SetActive(false);
		TweenAlpha ta = m_imageFinish.GetComponent<TweenAlpha>();
		ta.ResetToBeginning();
		ta.PlayForward();
		m_imageBlack.GetComponent<TweenAlpha>().ResetToBeginning();
		// EventDelegate.Set replaces the earlier finish handlers rather than adding to them, so
		// repeated shows do not stack ImagePlayEnd calls.
		EventDelegate.Set(ta.onFinished, ImagePlayEnd);
		// m_uiBase must already be set, which Show does before calling ShowWindow.
		m_uiBase.closeWinAction = OnClose;
	}

	void OnClose()
	{
		m_uiBase.HideWindow();
		HideWindow ();
	}
	
	void ImagePlayEnd()
	{
		m_imageBoard.gameObject.SetActive(false);
		m_dialogImageTrans.gameObject.SetActive(true);
		m_uiBase.ShowWindow();
	}

	public static void Show(string head, string text, string storyImage, string blackImage, System.Action callback)
	{
		UIDialogBase.DialogInfo di = new UIDialogBase.DialogInfo();
		di.head = head;
		di.isLeft = true;
		di.dialog = text;
		di.callback = callback;
		di.name = Localization.Get("Rita");
		UIMemory win = UIWindowManager.Singleton.GetUIWindow<UIMemory>();
		win.m_uiBase = UIDialogBase.SetInfo(di);
		// With an empty storyImage only m_image is hidden; the finish and black textures keep
		// whatever they held from an earlier call.
		if (string.IsNullOrEmpty(storyImage))
		{
			win.m_image.gameObject.SetActive(false);
		}
		else
		{
			win.m_image.gameObject.SetActive(true);
			win.m_image.mainTexture = Resources.Load<Texture>("Image/" + storyImage);
			win.m_imageFinish.mainTexture = Resources.Load<Texture>("Image/" + storyImage);
			win.m_imageBlack.mainTexture = Resources.Load<Texture>("Image/" + blackImage);
		}
		win.ShowWindow();
	}
}
