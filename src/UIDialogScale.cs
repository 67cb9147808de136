using UnityEngine;

/// <summary>
/// A dialog window that pops in with a scale: the TweenScale on its root is its show and hide
/// effect (one is added, from 0.8 to 1 in 0.2 s, when the prefab has none).
/// </summary>
public class UIDialogScale : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();
        if (mUIObject.GetComponents<TweenScale>().Length == 0)
        {
            TweenScale scale = mUIObject.AddComponent<TweenScale>();
            scale.from = new Vector3(0.8f, 0.8f, 1f);
            scale.to = Vector3.one;
            scale.duration = 0.2f;
            scale.enabled = false;
        }
    }
}
