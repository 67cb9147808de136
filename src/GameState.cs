/*
 * Runs the match-3 gameplay screen as a State. OnCreate publishes the instance, loads the game
 * area and constructs GameLogic, which this state then drives: it initializes it on entry, clears
 * it on exit, and forwards Update and FixedUpdate to it each frame. Popups pause the game, and
 * closing one resumes it, except for UIStageInfo. Opening or closing a popup can trigger guide
 * (FTUE) steps for that window's prefab. The back key is routed by priority, and BackToMap leaves
 * through a loading screen into the Login state.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using FullInspector;
using VelteRenSdk;
using UnityEngine;

public class GameState : State
{

    /// <summary>
    /// Assigned in OnCreate and null before it.
    /// </summary>
    public static GameState Instance = null;

    public GameObject GameArea
    {
        get;
        protected set;
    }

    #region 重写父类方法
    public override void PopUpStoreUI()
    {
        UIStore store = UIWindowManager.Singleton.GetUIWindow<UIStore>();
        store.SetTab(UIStore.StoreTab.COIN);
        PopUpSubWindow(store);
    }

    /// <summary>
    /// When the current guide has a popup step for this prefab, a "UIFTUEMask" window is shown
    /// before the popup. After the popup is shown, open-trigger guide items for it are loaded, and
    /// the mask is hidden once the guide window itself has shown. Every popup pauses GameLogic, and
    /// only UIMessageBox also blurs the game area.
    /// </summary>
    public override void PopUpWindow(UIWindow pWindow)
    {
        UIWindow ftuemask = null;
        if (FtueManager.Instance != null && FtueManager.Instance.CurrentFtue != null && FtueManager.Instance.CurrentFtue.HasPopWindowFtue(pWindow.prefabName))
        {
		    ftuemask = UIWindowManager.Singleton.CreateWindow<UIWindow>("UIFTUEMask",UIWindowManager.Anchor.Center, false, true);
            ftuemask.ShowWindow();
        }

        // The callback is set before the window is handed to base.PopUpWindow.
        pWindow.SetShowWindowCallback(() =>
        {
            if (FtueManager.Instance != null && FtueManager.Instance.HasFtue())
            {
                List<FtueItem> items = FtueManager.Instance.CurrentFtue.GetWindowFtue(pWindow.prefabName, (int)FtueItem.PopupWindowTriggerType.open);
                if (items.Count > 0)
                {
                    FtueManager.Instance.ChangeUIParent(true);
                    UIFTUENew ftue = UIWindowManager.Singleton.GetUIWindow<UIFTUENew>();
                    ftue.LoadFtueData(items);
                    ftue.SetShowWindowCallback(() =>
                    {
                        ftuemask.HideWindow(true);
                    });
                    ftue.ShowFTUE(null);
                }
            }
        });

        base.PopUpWindow(pWindow);

        Util.PlaySound("26UIIn");

        GameLogic.Singleton.PauseGame();
        if (pWindow.GetType() == typeof(UIMessageBox))
        {
            CameraEffectManager.Singleton.BlurGameArea(true, false);
        }
    }

    /// <summary>
    /// Closing UIStageInfo leaves the game paused, while any other popup resumes it. The blur is
    /// removed only for UIMessageBox, matching PopUpWindow. Whatever bCloseAfterHide the caller
    /// passes, base always receives false.
    /// </summary>
    public override bool ClosePopUpWindow(bool bClose = true, bool bCloseAfterHide = true)
    {
        if (m_popUpWindow != null)
        {
            System.Type tmpType = m_popUpWindow.GetType();
            if (tmpType != typeof(UIStageInfo))
            {
                GameLogic.Singleton.ResumeGame();
            }

            if (tmpType == typeof(UIMessageBox))
            {
                CameraEffectManager.Singleton.BlurGameArea(false, false);
            }
            // The window is captured in a local because the lambda would otherwise read
            // m_popUpWindow when it runs, after the field may point elsewhere.
            UIWindow tmpwindow = m_popUpWindow;
            m_popUpWindow.SetHideWindowCallback(() =>
            {
                if (FtueManager.Instance != null && FtueManager.Instance.HasFtue())
                {
                    List<FtueItem> items = FtueManager.Instance.CurrentFtue.GetWindowFtue(tmpwindow.prefabName, (int)FtueItem.PopupWindowTriggerType.close);
                    if (items.Count > 0)
                    {
                        FtueManager.Instance.ChangeUIParent(false);
                        UIFTUENew ftue = UIWindowManager.Singleton.GetUIWindow<UIFTUENew>();
                        ftue.LoadFtueData(items);
                        ftue.ShowFTUE(null);
                    }
                }
            });
        }
        Util.PlaySound("27UIOut");
        return base.ClosePopUpWindow(bClose,false);
    }
    #endregion

    /// <summary>
    /// Instance and GameArea are set and GameLogic is constructed here, before DoInitState uses
    /// GameLogic.Singleton.
    /// </summary>
    public override void OnCreate()
    {
        base.OnCreate();
        Instance = this;
        GameArea = Match3Application.Singleton.LoadGameArea();
        new GameLogic();
    }

    public override void DoInitState()
    {
        base.DoInitState();

        // Guide data for the game stage is loaded before GameLogic.Init runs.
        if (FtueManager.Instance != null)
        {
            FtueManager.Instance.InitFtue();
            FtueManager.Instance.LoadStageFtue(FtueType.Game);
        }

        GameLogic.Singleton.Init();

        UIWindowManager.Singleton.GetUIWindow<UIGameBackground>().ShowGameBackground();
        CameraEffectManager.Singleton.EndBlurRapid();

        // 重置游戏速度为1倍速，在UIGameLogic::InitGame()根据用户观看视频奖励，再重新设置游戏速度
        CapsConfig.Instance.GameSpeed = 1;

        UIWindowManager.Singleton.GetUIWindow<UICloudConnect>().HideWindow(true);

        GameArea.SetActive(true);
        MapGlobal.DisableMapTouchParam();


    }

    /// <summary>
    /// Undoes DoInitState: the game is cleared, the background hidden and the game area
    /// deactivated.
    /// </summary>
    public override void DoDeInitState()
    {
        base.DoDeInitState();

        GameLogic.Singleton.ClearGame();

        UIWindowManager.Singleton.GetUIWindow<UIGameBackground>().HideWindow(false);

        GameArea.SetActive(false);
    }

    public override void Update()
    {
        base.Update();
        GameLogic.Singleton.Update();
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        GameLogic.Singleton.FixedUpdate();
    }

    #region 返回键处理
    /// <summary>
    /// Checks run in order, each stopping the rest: loading, back-button lock, visible guide, open
    /// main menu (quit), open popup (its own handler), and otherwise the game menu.
    /// </summary>
    public override void OnBackKey()
    {
        base.OnBackKey();

        //正在载入，不进行操作
        if (GlobalVars.IsLoading)
        {
            return;
        }
        //正在营救小猫，由小猫代码屏蔽返回键
        if (GlobalVars.LockBackButton)
        {
            return;
        }
        if (UIWindowManager.Singleton.IsVisible<UIFTUENew>())
        {
            return;
        }

        if (SingletonClass<HudManager>.Instance.m_bShowMainMenu)
        {
            SingletonClass<HudManager>.Instance.OnQuitClicked();
            return;
        }
        if (m_popUpWindow != null)
        {
            m_popUpWindow.OnBackKey();
            return;
        }
        else
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameMenu>().OnBackKey();
            return;
        }

    }
    #endregion

    /// <summary>
    /// The actual return runs inside the loading screen's callback.
    /// </summary>
    public void BackToMap()
    {
        UILoadingGame.ShowLoading(() =>
        {
            _BackToMap();
        });
    }

    private void _BackToMap()
    {
        if (UIWindowManager.Singleton.IsVisible<UIFailedAnim>())
        {
            UIWindowManager.Singleton.GetUIWindow<UIFailedAnim>().HideWindow(true);
        }

        // Fires the SawMap starter step only when StageAvailableCount is exactly 2.
        if (LocalUser.Current.StageAvailableCount == 2)
        {
            GlobalVars.InvokeStarterStep(StarterStep.SawMap);
        }

        LoginState.Instance.backFromGame = true;

        GlobalVars.CurAppFlow = TAppFlow.Map;
        CastleFlyEffectManager.Singleton.RemoveAll();
        // The switch to Login happens on the next frame. The map HUD items and last map scene are
        // requested right after the request.
        BaseApplication.BaseSingleton.ChangeStateNextFrame((byte)StateEnum.Login);
        HudManager.Instance.ShowMapItems();

        MapGlobal.LoadLastScene();

    }


}
