/*
 * Only stores two integer offsets, x and y, set on the component.
 */
using UnityEngine;

namespace TiledMap
{
	[AddComponentMenu("TiledMap/MapImportOffset")]
	public class MapImportOffset : MonoBehaviour 
	{
		public int x;
		public int y;
	}
}
