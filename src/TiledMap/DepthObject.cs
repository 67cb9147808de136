/*
 * Holds depth data for map objects. DynamicUnit stores a depth, mirrors it into its DepthObject
 * when one is attached, and reports each change to the MapObjectSort singleton, which it leaves on
 * destruction. ImageRef copies its position and color onto an image each frame and reads back that
 * image's MapUnit depth. Grid and Layer only hold grid coordinates and lists.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TiledMap
{
	public class DepthObject {
		public Transform transform;
		public float depth;
		public SortedPanel panel;
	}
	
	public class DynamicUnit : MonoBehaviour
	{
		public float depth;
		[System.NonSerialized] public DepthObject depthObject;
		private void OnDestroy()
		{
			SingletonClass<MapObjectSort>.Singleton.RemoveObject (gameObject);
		}
		public void SetDepth(float depth)
		{
			this.depth = depth;
			if (depthObject !=  null)
			{
				depthObject.depth = depth;
			}
			SingletonClass<MapObjectSort>.Singleton.UpdateDynamicObject(this);
		}

	}

	[AddComponentMenu("TiledMap/Grid")]
	public class Grid : MonoBehaviour {
		public int x;
		public int y;
		public GameObject obj;
	}

	public class ImageRef : MonoBehaviour
	{
		public UnityEngine.UI.Image image;
		public Color color;
		public float depth;
		private MapUnit refUnit;
		private void Start()
		{
			// Color starts white here, replacing any value set in the inspector.
			color = Color.white;
			refUnit = image.GetComponent<MapUnit>();
		}
		private void Update()
		{
			image.transform.position = transform.position;
			image.color = color;
			depth = refUnit.depth;
		}
	}
	
	[AddComponentMenu("TiledMap/Layer")]
	public class Layer : MonoBehaviour {
		public List<Grid> Grids = new List<Grid>();
	}
}
