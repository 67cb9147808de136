/*
 * On start, edits the main map's walkable grid, with coordinates given relative to the map centre.
 * For example, (-2, 3) with centre (50, 50) sets cell [48, 53].
 */
using UnityEngine;

[AddComponentMenu("Game/Map/RoutingChange")]
public class RoutingChange : MonoBehaviour {
    public Vector2[] disableRouting;
    public Vector2[] enableRouting;

	void Start()
	{
		bool[,] routing = MapGlobal.MainMap.routing;
		int center_x = MapGlobal.MainMap.centerX;
		int center_y = MapGlobal.MainMap.centerY;
		if (disableRouting != null)
		{
			for (int i = 0; i < disableRouting.Length; ++i)
			{
				routing[(int)disableRouting[i].x + center_x, (int)disableRouting[i].y + center_y] = false;
			}
		}
		if (enableRouting != null)
		{
			// Enabling runs after disabling, so a cell listed in both ends up walkable.
			for (int i = 0; i < enableRouting.Length; ++i)
			{
				routing[(int)enableRouting[i].x + center_x, (int)enableRouting[i].y + center_y] = true;
			}
		}
	}
}
