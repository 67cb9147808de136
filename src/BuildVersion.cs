/// <summary>
/// The version of this build: the number that the save and the server compare (UserData upgrades
/// saves made before 153122 and 183122), and the one analytics reports.
/// </summary>
public static class BuildVersion
{
    public static int clientVersionNumber = 190000;
    public static string GAVersion = "1.9.0";
}
