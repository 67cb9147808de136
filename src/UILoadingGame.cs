/*
 * Shows a loading screen whose Animator drives the timing: a caller's load action runs once the
 * animator reaches the "loading" state, and the window hides once it reaches "end". The static
 * entry points set the shared GlobalVars.IsLoading flag, store the action on the one window
 * instance and show it. OnUpdate polls animator layer 0 every frame. In auto-hide mode a
 * "load_finish" trigger fires 0.3 seconds after the action. In manual mode nothing moves on until
 * ManualHide fires that trigger, and the "end" check then clears IsLoading and hides the window.
 */
using UnityEngine;
 
public class UILoadingGame : UIWindow
{
    bool m_isLoaded = false;
    Animator m_anim = null;
    System.Action m_loadAction;
    bool m_isAutoHide = false;

    public static void ShowLoading(System.Action loadAction)
    {
        GlobalVars.IsLoading = true;
        UILoadingGame win = UIWindowManager.Singleton.GetUIWindow<UILoadingGame>();
        // The action is stored on the window instance, so a second call made before the first load
        // runs replaces the pending action.
        win.m_loadAction = loadAction;
        win.m_isAutoHide = true;
        win.ShowWindow();
    }

    public static void ShowLoadingManualHide(System.Action loadAction)
    {
        GlobalVars.IsLoading = true;
        UILoadingGame win = UIWindowManager.Singleton.GetUIWindow<UILoadingGame>();
        win.m_loadAction = loadAction;
        win.m_isAutoHide = false;
        win.ShowWindow();
    }

    public static void ManualHide()
    {
        UILoadingGame win = UIWindowManager.Singleton.GetUIWindow<UILoadingGame>();
        // Auto-hide is switched on here so that OnUpdate's "end" check can hide the window once
        // the finish animation completes.
        win.m_isAutoHide = true;
        win.m_anim.SetTrigger("load_finish");
    }
  
    public override void OnCreate()
    {
        base.OnCreate();
        m_anim = GetChildComponent<Animator>("Anim");
        // The window is only ever scaled up: a width of 1704 gives 1.5, while 960 gives about 0.85
        // and leaves the scale unchanged.
        float scale = CastleApplication.Singleton.Width / 1136f;
        if (scale > 1)
            mUIObject.transform.localScale = new Vector3(scale, scale, 1);
    }

    public override void OnShow()
    {
        base.OnShow();
        // Reset on every show so the stored action runs once per showing.
        m_isLoaded = false;
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (!m_isLoaded)
        {
            var info = m_anim.GetCurrentAnimatorStateInfo(0);
            if(info.IsName("loading"))
            {
                // The field is cleared before the call, so an action that starts another loading
                // can store its own action without it being wiped.
                System.Action action = m_loadAction;
                m_loadAction = null;
                //首次加载
                m_isLoaded = true;
                action();
                // In manual mode the animation stays in "loading" until ManualHide sets the
                // trigger.
                if (!m_isAutoHide)
                    return;
                Timer.AddDelayFunc(0.3f, delegate()
                   {
                       m_anim.SetTrigger("load_finish");
                   });
            }
        }

        //结束
        if (m_isLoaded && m_isAutoHide)
        {
            if (m_anim.GetCurrentAnimatorStateInfo(0).IsName("end"))
            {
                GlobalVars.IsLoading = false;
                HideWindow();
            }
        }
    }

    public override void OnHide()
    {
        base.OnHide();
    }
}
