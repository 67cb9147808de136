/// <summary>
/// The ad set-up that the device side reports.
/// </summary>
public static class AdTree
{
    /// <summary>
    /// The values of HudManager.mediaFlag (the device's getMediaFlag): 0 when no ad medium is set
    /// up.
    /// </summary>
    public static class MediaFlag
    {
        public const int Nothing = 0;
    }
}
