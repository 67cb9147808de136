using UnityEngine;
using HedgehogTeam.EasyTouch;

/// <summary>
/// Pans and zooms the map: sits on MapTerrain, whose local position is the view's offset and whose
/// scale is the zoom. A finger dragged over the map (not over the UI, and only while
/// MapGlobal.MapEnable) moves the terrain with it, the view's centre kept on the map when the map
/// has a size.
/// </summary>
[AddComponentMenu("Game/Map/MapDrag")]
public class MapDrag : MonoBehaviour
{
    /// <summary>
    /// Terrain scale; set it, then call UpdateZoom (a change is also picked up on the next
    /// Update).
    /// </summary>
    public float zoom = CustomConfig.MapInitScale;

    private bool m_dragging;
    private Vector2 m_lastTouch;

    /// <summary>
    /// The terrain's offset in screen units (the design resolution, Width x Height).
    /// </summary>
    public Vector2 position
    {
        get { return transform.localPosition; }
        set { transform.localPosition = new Vector3(value.x, value.y, transform.localPosition.z); }
    }

    public float screenHalfWidth
    {
        get { return BaseApplication.BaseSingleton.Width / 2f; }
    }

    public float screenHalfHeight
    {
        get { return BaseApplication.BaseSingleton.Height / 2f; }
    }

    void OnEnable()
    {
        EasyTouch.On_TouchStart += OnTouchStart;
        EasyTouch.On_Swipe += OnSwipe;
        EasyTouch.On_TouchUp += OnTouchUp;
    }

    void OnDisable()
    {
        EasyTouch.On_TouchStart -= OnTouchStart;
        EasyTouch.On_Swipe -= OnSwipe;
        EasyTouch.On_TouchUp -= OnTouchUp;
        m_dragging = false;
    }

    void Update()
    {
        if (transform.localScale.x != zoom)
        {
            UpdateZoom();
        }
    }

    /// <summary>
    /// Applies zoom to the terrain and keeps the view inside the map.
    /// </summary>
    public void UpdateZoom()
    {
        transform.localScale = new Vector3(zoom, zoom, 1);
        position = Clamp(position);
    }

    private void OnTouchStart(Gesture gesture)
    {
        if (!MapGlobal.MapEnable || gesture.isOverGui)
        {
            return;
        }
        m_dragging = true;
        m_lastTouch = gesture.position;
    }

    private void OnSwipe(Gesture gesture)
    {
        if (!m_dragging)
        {
            return;
        }
        if (!MapGlobal.MapEnable)
        {
            m_dragging = false;
            return;
        }
        // Touches are in device pixels; the terrain moves in design units, e.g. a 100-pixel drag
        // on a 2000-pixel-high screen with a design height of 1000 moves it 50.
        float fix = (float)BaseApplication.BaseSingleton.Height / Screen.height;
        Vector2 delta = (gesture.position - m_lastTouch) * fix;
        m_lastTouch = gesture.position;
        position = Clamp(position + delta);
    }

    private void OnTouchUp(Gesture gesture)
    {
        m_dragging = false;
    }

    /// <summary>
    /// The map's diamond reaches (width + height) / 4 tiles from its centre each way; the offset
    /// may move it until its edge meets the screen's centre, as the role's focus centres the view
    /// on any cell. A map without a size leaves the offset alone.
    /// </summary>
    private Vector2 Clamp(Vector2 pos)
    {
        TiledMap.Map map = MapGlobal.MainMap;
        if (map == null || map.width + map.height == 0)
        {
            return pos;
        }
        float maxX = (map.width + map.height) * map.tilewidth / 4f * zoom;
        float maxY = (map.width + map.height) * map.tileheight / 4f * zoom;
        return new Vector2(Mathf.Clamp(pos.x, -maxX, maxX), Mathf.Clamp(pos.y, -maxY, maxY));
    }
}
