/*
 * Plays a one-shot frame animation at a map point: StartPlay converts a screen position into
 * terrain-local space and restarts the clock, then Update shows one image per step and holds the
 * last.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("Game/Map/BuildingUpgrade")]
public class BuildingUpgrade : MonoBehaviour
{
    public Image[] sprites;
    private float time;
    private const float STEP = 0.14f;
    void Start ()
    {
        UpdateIndex(-1);
    }
    void Update ()
    {
        time += Time.deltaTime;
        // Minus one leaves the first step blank; e.g. time 0.3 gives 2 - 1 = frame 1.
        int index = (int)(time / STEP) - 1;
        if (index >= sprites.Length)
            index = sprites.Length - 1;

        UpdateIndex(index);
    }
    public void StartPlay(Vector2 pos)
    {
        float fix = (float)CastleApplication.Singleton.Height / (float)Screen.height;
        pos *= fix;
        float scale = MapGlobal.MapTerrain.transform.localScale.x;
        // Shifts the origin to the screen centre before undoing the terrain's offset and scale.
        Vector3 v = new Vector3(pos.x - CastleApplication.Singleton.Width / 2, pos.y - CastleApplication.Singleton.Height / 2);
        v -= MapGlobal.MapTerrain.transform.localPosition;
        v /= scale;
        transform.localPosition = v;
        gameObject.SetActive(true);
        UpdateIndex(-1);
        time = 0;
        // Inverse scale keeps the animation the same size at any terrain zoom.
        transform.localScale = new Vector3(1.0f / scale, 1.0f / scale, 1);
    }
    private void UpdateIndex(int index)
    {
        for (int i = 0; i < sprites.Length; ++i)
            sprites[i].gameObject.SetActive(false);
        if (index < sprites.Length && index >= 0)
            sprites[index].gameObject.SetActive(true);
    }
}
