/*
 * Maps a layer kind to a fixed, very negative depth. All three values fall below -10000, so
 * MapObjectSort puts these layers in its back panel, ordered terrain, then back, then grass, since
 * lower depth sorts first.
 */
using UnityEngine;

// 地图的第一层，地面，地表
namespace TiledMap
{
	public class StaticLayer : MonoBehaviour
	{
		public LayerType type;
        public const int GrassDepth = -99400;
        public const int TerrainDepth = -99900;
        public const int BackDepth = -99890;
		public enum LayerType
		{
			GrassLayer=0,
			TerrainLayer=1,
			BackLayer=2

		}

        public int GetDepth()
        {
            if (type == LayerType.GrassLayer)
            {
                return StaticLayer.GrassDepth;
            }
            else if (type == LayerType.TerrainLayer)
            {
                return StaticLayer.TerrainDepth;
            }
            return StaticLayer.BackDepth;
        }
	}
}
