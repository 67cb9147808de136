/// <summary>
/// The developer's test panel, switched on and off by the HUD's test button (shown only with
/// GameEnviroment.OpenDevModeOnMobile); its tools are objects of its prefab.
/// </summary>
public class UITest : UIWindow
{
}
