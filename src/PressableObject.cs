/*
 * A map unit that turns EasyTouch taps, touch downs and touch ups into hooks that subclasses
 * override: OnTapImpl, OnLongTapStart, OnLongTap and OnLongTapCancle. Each instance raycasts the
 * touch against its own BoxCollider through the map camera. Two static flags let the first
 * instance that handles a tap or touch down keep the others from handling it too. Update counts
 * the hold time and fires OnLongTap after one second. The ResetDepth overloads set the render
 * depth from the bottom edge of the collider.
 */
using UnityEngine;
using TiledMap;
using HedgehogTeam.EasyTouch;

[AddComponentMenu("Game/Map/PressableObject")]
public class PressableObject : MapUnit
{
    /// <summary>
    /// Shared by all instances. It is set when an OnTapImpl returns true, which makes later
    /// instances skip that tap, and each instance's Update clears it.
    /// </summary>
    private static bool eventTapDealed;
    /// <summary>
    /// The maximum length of the touch ray cast against the collider.
    /// </summary>
    private const float RAY_DIST = 1000;
    private RaycastHit m_hitInfo;
    protected BoxCollider m_collider;

    /// <summary>
    /// Shared by all instances. It is set from OnLongTapStart's result, and any touch up clears it.
    /// </summary>
    private static bool eventLongTapDealed;
    private float m_touchTime;
    /// <summary>
    /// True from an accepted touch down until a touch up or until the long tap fires.
    /// </summary>
    private bool m_isTouchStart;

    protected Animator m_animator;

    protected virtual void Init()
    {

    }

    /// <summary>
    /// The static EasyTouch events hold this instance until OnDestroy removes the handlers.
    /// </summary>
    void Awake()
    {
        m_collider = GetComponent<BoxCollider>();
        m_animator = GetComponent<Animator>();   
        HedgehogTeam.EasyTouch.EasyTouch.On_TouchDown += this.OnTouchDown;
        HedgehogTeam.EasyTouch.EasyTouch.On_TouchUp += this.OnTouchUp;
        EasyTouch.On_SimpleTap += this.OnTap;
        Init();
    }

    override protected void OnDestroy()
    {
        base.OnDestroy();
        HedgehogTeam.EasyTouch.EasyTouch.On_TouchDown -= this.OnTouchDown;
        HedgehogTeam.EasyTouch.EasyTouch.On_TouchUp -= this.OnTouchUp;
        HedgehogTeam.EasyTouch.EasyTouch.On_SimpleTap -= OnTap;
    }

    private void Update()
    {
        // Runs in every instance each frame, so a tap that one object handled blocks the others
        // only until the next Update.
        eventTapDealed = false;

        if(m_isTouchStart)
        {
            m_touchTime += Time.deltaTime;
            // The long-tap threshold is one second of held time. Clearing m_isTouchStart first
            // means the following touch up will not call OnLongTapCancle.
            if(m_touchTime > 1.0f)
            {
                m_isTouchStart = false;
                OnLongTap();
            }
        }
    }

    public BoxCollider GetCollider()
    {
        return m_collider;
    }
    
    /// <summary>
    /// Taps are ignored while MapGlobal.MapEnable is false, for example during a story. The "press"
    /// animator bool is set before OnTapImpl, whatever it returns.
    /// </summary>
    private void OnTap(Gesture ges)
    {
        if(!eventTapDealed && MapGlobal.MapEnable)
        {
            if(IsTapInCollider(ges))
            {       
                if(m_animator != null)
                {
                    m_animator.SetBool("press", true);
                }
                eventTapDealed = OnTapImpl();
            }
        }
    }

    /// <summary>
    /// A missing collider means the object can never be tapped.
    /// </summary>
    private bool IsTapInCollider(Gesture ges)
    {
        if(m_collider == null)
        {
            return false;
        }

        Vector2 touchPosition = ges.position;
        Ray ray = MapGlobal.MapCamera.ScreenPointToRay(touchPosition);   
        if(m_collider.Raycast(ray, out m_hitInfo, RAY_DIST))
        {
            return true;
        }
        return false;
    }

    private void OnTouchDown(Gesture ges)
    {
        // A touch down on this collider starts the hold timer even when OnLongTapStart returns
        // false. The return value only decides whether other instances are blocked.
        if(!eventLongTapDealed && MapGlobal.MapEnable && IsTapInCollider(ges) && !m_isTouchStart)
        {
            eventLongTapDealed = OnLongTapStart(ges.position);
            m_isTouchStart = true;
            m_touchTime = 0;
        }
    }

    /// <summary>
    /// Every instance receives every touch up. OnLongTapCancle runs only for an instance whose hold
    /// was still running.
    /// </summary>
    private void OnTouchUp(Gesture ges)
    {
        eventLongTapDealed = false;
        if(m_isTouchStart)
        {
            OnLongTapCancle();
        }
        m_isTouchStart = false;
    }

    /// <summary>
    /// Return true to mark the tap as handled, so that other pressable objects ignore it.
    /// </summary>
    virtual protected bool OnTapImpl()
    {
        return false;
    }

    virtual protected void OnLongTap()
    {
        
    }

    /// <summary>
    /// Return true to claim the touch down, so that other objects do not start a long tap.
    /// </summary>
    virtual protected bool OnLongTapStart(Vector2 pos)
    {
        return false;
    }

    virtual protected void OnLongTapCancle()
    {
        
    }

    //--------------begin 新的渲染层级--------------
    public void ResetDepth(Vector3 parentPos, int offsetY)
    {
        // Objects with staticDepth keep their current depth.
        if(staticDepth)
        {
            return;
        }
        // colliderBottom is the bottom edge of the collider in local space. For example, center.y
        // 1 and size.y 4 give -1, so depth is measured from that edge plus offsetY.
        float colliderBottom = 0;

        if(m_collider != null)
        {
            colliderBottom = m_collider.center.y - m_collider.size.y / 2;
        } 
   
        Vector3 pos = transform.localPosition + parentPos + new Vector3(0 , offsetY + colliderBottom);
        SetDepth(MapUtil.GetDepthByPosition(pos));
    }

    /// <summary>
    /// The same calculation as the overload above, but the depth is taken relative to the given
    /// map.
    /// </summary>
    public void ResetDepth(Map map, Vector3 parentPos, int offsetY)
    {
        if(staticDepth)
        {
            return;
        }
        float colliderBottom = 0;

        if(m_collider != null)
        {
            colliderBottom = m_collider.center.y - m_collider.size.y / 2;
        }   

        Vector3 pos = transform.localPosition + parentPos + new Vector3(0 , offsetY + colliderBottom);
        SetDepth(MapUtil.GetDepthByPosition(pos, map, 0));
    }

    //---------------end 新的渲染层级--------------
}
