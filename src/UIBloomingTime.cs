/*
 * Centered game-camera window that praises a combo: ShowBlooming picks one of three child banners
 * and a matching sound by combo count, then shows the window.
 */
using UnityEngine;

public class UIBloomingTime : UIWindow
{
    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Center;
    }

    public override UIWindow.WindowCamera GetDefaultCamera()
    {
        return UIWindow.WindowCamera.GameCamera;
    }

    public override void OnCreate()
    {
        base.OnCreate();
        
    }

    /// <summary>
    /// Tiers: below 7 shows Excellent4, 7 to 9 shows Excellent6, 10 or more shows Excellent8; e.g.
    /// 8 plays elecellent. The ranges do not overlap, so exactly one banner stays active, and zero
    /// or negative counts fall in the first tier.
    /// </summary>
    public void ShowBlooming(int combcount)
    {
        if (combcount < 7)
        {
            Util.PlaySound("good");
            GetChildComponent<Transform>("Excellent4").gameObject.SetActive(true);
            GetChildComponent<Transform>("Excellent6").gameObject.SetActive(false);
            GetChildComponent<Transform>("Excellent8").gameObject.SetActive(false);
        }

        if (combcount >= 7 && combcount < 10)
        {
            Util.PlaySound("elecellent");
            GetChildComponent<Transform>("Excellent4").gameObject.SetActive(false);
            GetChildComponent<Transform>("Excellent6").gameObject.SetActive(true);
            GetChildComponent<Transform>("Excellent8").gameObject.SetActive(false);
        }

        if (combcount >= 10)
        {
            Util.PlaySound("amazing");
            GetChildComponent<Transform>("Excellent4").gameObject.SetActive(false);
            GetChildComponent<Transform>("Excellent6").gameObject.SetActive(false);
            GetChildComponent<Transform>("Excellent8").gameObject.SetActive(true);
        }

        ShowWindow();
    }
}
