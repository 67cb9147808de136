/*
 * Confirmation pop-up for leaving the app: confirm shows the loading screen and quits from its
 * callback, cancel only closes the pop-up, and the map stays blurred while it is shown.
 */
using UnityEngine;

public class UIQuitConfirm : UIWindow
{

    public override void OnCreate()
    {
        base.OnCreate();

        AddChildComponentMouseClick("ConfirmBtn", () =>
        {
            UILoading.ShowLoading(() =>
            {
                Application.Quit();
            });
        }); 

        AddChildComponentMouseClick("CancelBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        });
    }

    public override void OnCloseWindow()
    {
        base.OnCloseWindow();
    }

    public override void OnShow()
    {
        base.OnShow();

        MapGlobal.Blur(true);
    }

    public override void OnHide()
    {
        base.OnHide();

        MapGlobal.Blur(false);
    }

}
