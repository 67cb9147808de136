/*
 * Groups map units and static layers. On Start, each static layer is registered with MapObjectSort
 * at its fixed depth. ResetDepth recomputes unit depths from each unit's position shifted by the
 * group's own local position and offsetY, using either the y-based or the grid-based rule. Destroy
 * destroys the units and unregisters and destroys the layers.
 */
using UnityEngine;
using System.Collections.Generic;

// 在地图上的单位
namespace TiledMap
{
	[AddComponentMenu("Game/Map/UnitGroup")]
	public class UnitGroup : MonoBehaviour 
	{
		public List<MapUnit> units = new List<MapUnit>(); // 地图单位列表
		
		public List<StaticLayer> staticLayers=new List<StaticLayer> (); 
		
		public int offsetY;

		// Use this for initialization
		void Start () 
		{
			AddSortObject ();
		}

		public void AddSortObject()
		{
			for(int i=0;i<staticLayers.Count;i++)
			{
				MapObjectSort.Singleton.AddObject(staticLayers[i].transform,staticLayers[i].GetDepth());
			}
		}
		
		public void ResetDepth(int offsetY=0)
		{
            Vector3 offset;

            Vector3 localPosition = gameObject.transform.localPosition;
            // Adding the group's local position to a unit's local position places the unit in the
            // group parent's space, ignoring the group's rotation and scale. With the group at y
            // 100, offsetY 20 and a unit at y 5, the y is 125 and the depth is -1250.
            offset = new Vector3(localPosition.x, gameObject.transform.localPosition.y + offsetY, gameObject.transform.localPosition.z);

            for (int i = 0; i < units.Count; i++)
            {
                // SetDepth skips units marked staticDepth and does not move buckets.
                units[i].SetDepth(MapUtil.GetDepthByPosition(units[i].transform.localPosition + offset));
            }
		}

        public void ResetDepth(Map map, int offsetY = 0)
        {
            Vector3 offset;

            Vector3 localPosition = gameObject.transform.localPosition;
            offset = new Vector3(localPosition.x, gameObject.transform.localPosition.y + offsetY, gameObject.transform.localPosition.z);

            for (int i = 0; i < units.Count; i++)
            {
                units[i].SetDepth(MapUtil.GetDepthByPosition(units[i].transform.localPosition + offset, map));
            }
        }

        public void Destroy()
        {
            for (int i = 0; i < units.Count; i++)
            {
                // Each unit's OnDestroy removes its own sort entry.
                GameObject.Destroy(units[i].gameObject);
            }

            for (int i = 0; i < staticLayers.Count; i++)
            {
                // The layer's parent must be the SortedPanel it was added to, since the lookup
                // reads the parent's panel component.
                MapObjectSort.Singleton.RemoveObject(staticLayers[i].gameObject);
                GameObject.Destroy(staticLayers[i].gameObject);
            }
        }
	}
}
