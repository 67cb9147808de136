/// <summary>
/// A speech box with a story picture behind it, for one line of a story.
/// </summary>
public class UIDialog : UIDialogBase
{
    /// <summary>
    /// Fills the story speech box with the line and the picture (none when empty); the caller
    /// shows it.
    /// </summary>
    public static UIDialog SetInfo(DialogInfo info, string storyImage)
    {
        UIDialog window = UIWindowManager.Singleton.GetUIWindow<UIDialog>();
        window.closeWinAction = null;
        window.ShowInfo(info);
        window.ShowStoryImage(storyImage);
        return window;
    }
}
