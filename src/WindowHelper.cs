using UnityEngine;

/// <summary>
/// Watches the screen: when its size changes (rotation, a resized window), the application works
/// out its UI width and height again.
/// </summary>
public static class WindowHelper
{
    private static int s_width;
    private static int s_height;

    public static void Update()
    {
        if (Screen.width == s_width && Screen.height == s_height)
        {
            return;
        }
        bool first = s_width == 0 && s_height == 0;
        s_width = Screen.width;
        s_height = Screen.height;
        // The first size is the one the application was made with.
        if (!first && BaseApplication.BaseSingleton != null && s_width > 0 && s_height > 0)
        {
            BaseApplication.BaseSingleton.CalcWH();
        }
    }
}
