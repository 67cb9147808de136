/// <summary>
/// The analytics settings, copied from GameEnviroment by CastleAppLauncher before the application
/// starts, for the plug-in side to read.
/// </summary>
public static class GameEnviromentPlugin
{
    public static bool EnableGA;
    public static string GA_GameKey;
    public static string GA_SecretKey;
    public static string GAVersion;
}
