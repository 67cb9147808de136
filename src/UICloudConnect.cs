/// <summary>
/// The small sign shown while the game logs in to the cloud; it hides itself once the login is
/// no longer running.
/// </summary>
public class UICloudConnect : UIWindow
{
    public void ShowWifiState()
    {
        ShowWindow();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (uiWindowState == UIWindowStateEnum.Show && CloudLoginManager.Instance != null
            && CloudLoginManager.Instance.CurrLoginState != KiiLoginState.Logining)
        {
            HideWindow();
        }
    }
}
