/*
 * Buckets map objects by depth. Init creates, under the outer SortedPanel, a back panel, 31
 * sub-panels each covering 1000 depth units, and a front panel. Adding wraps a transform in a
 * DepthObject, reparents it to the bucket for its depth and marks that bucket dirty, so the bucket
 * re-sorts its children. MapUnits register on Start and unregister on destroy, and updates move an
 * object to another bucket when its depth crosses a boundary. Init must run before any add or
 * lookup, since GetSubPanel reads subPanels.
 */
using UnityEngine;
using TiledMap;

// 地图单位排序
public class MapObjectSort : SingletonClass<MapObjectSort>
{
    public SortedPanel SortedPanel;//最外层的父类
    public SortedPanel[] subPanels; // 存储角色所在的gameObject，通过排序，实现角色对应的展示效果，字节点中0-30，
    public SortedPanel subFront; // 存储ui的gameObject
    public SortedPanel subBack; // 存储背景的gameObject

    public void Init()
    {
        subPanels = new SortedPanel[31];
        GameObject obj = new GameObject();
        obj.transform.parent = SortedPanel.transform;
        obj.transform.localScale = Vector3.one;
        obj.transform.localPosition = Vector3.zero;
        subBack = obj.AddComponent<SortedPanel>();
        obj.name = "subBack";

        for (int i = 0; i < subPanels.Length; i++)
        {
            obj = new GameObject();
            obj.transform.parent = SortedPanel.transform;
            obj.transform.localScale = Vector3.one;
            obj.transform.localPosition = Vector3.zero;
            // Names show each bucket's lower bound: i = 0 is "sub-10000" and i = 30 is "sub20000".
            int index = (i - 10) * 1000;
            obj.name = "sub" + index;
            subPanels[i] = obj.AddComponent<SortedPanel>();
        }

        obj = new GameObject();
        obj.transform.parent = SortedPanel.transform;
        obj.transform.localScale = Vector3.one;
        obj.transform.localPosition = Vector3.zero;
        subFront = obj.AddComponent<SortedPanel>();
        obj.name = "subFront";
    }

    public DepthObject AddObject(MapUnit obj)
    {
        return AddObject(obj.transform, obj.depth);
    }

    public DepthObject AddObject(Transform trans, float depth)
    {
        DepthObject depthObject = new DepthObject();
        depthObject.transform = trans;
        depthObject.depth = depth;
        SetParent(depthObject);
        return depthObject;
    }

    // 根据深度进行排序
    private void SetParent(DepthObject obj)
    {
        SortedPanel panel = GetSubPanel(obj.depth); // 经历这一步以后，panel中就是相应的父类
        SetParent(obj, panel);
    }


    private void SetParent(DepthObject obj, SortedPanel panel)
    {
        obj.panel = panel;
        obj.transform.SetParent(panel.transform);
        panel.dirty = true;
        panel.objects.Add(obj);
    }

    public SortedPanel GetSubPanel(float depth)
    {
        int grayDepth = 1000; // 每个子面板覆盖的深度范围
        // The cast truncates toward zero, so -999 and 500 both land in index 10. Depth -1500 gives
        // 9, -11000 gives -1 and goes to the back panel, and 21000 gives 31 and goes to the front
        // panel.
        int index = (int)(depth / grayDepth) + 10;
        if (index < 0)
        {
            return subBack;
        }
        else if (index < subPanels.Length)
        {
            return subPanels[index];
        }
        else
        {
            return subFront;
        }
    }

    public void UpdateDynamicObject(DynamicUnit obj)
    {
        // The DepthObject is created on the first update.
        if (obj.depthObject == null)
        {
            obj.depthObject = Singleton.AddObject(obj.transform, obj.depth);
        }
        SortedPanel sub = GetSubPanel(obj.depth);
        if (sub != obj.depthObject.panel)
        {
            obj.depthObject.panel.RemoveObject(obj.depthObject);
            SetParent(obj.depthObject, sub);
        }
        // The bucket is marked dirty even when it is unchanged, so a depth change inside one
        // bucket still re-sorts its siblings.
        sub.dirty = true;
    }

    public void UpdateObjectPanel(MapUnit obj)
    {
        // 将该对象加入到SubPanel中， 该方法对发生position跳点转移的方法进行定位
        SortedPanel sub = GetSubPanel(obj.depth);
        // Only a unit that already has a DepthObject is moved. Otherwise the bucket is just marked
        // dirty.
        if (obj.depthObject != null && obj.depthObject.panel != sub)
        {
            obj.depthObject.panel.RemoveObject(obj.depthObject);
            SetParent(obj.depthObject, sub);
        }
        sub.dirty = true;
    }

    /// <summary>
    /// The front, back and sub-panels are searched in turn by the unit's DepthObject, and a match
    /// only drops the list entry. When no panel matches, the fallback searches the parent panel by
    /// GameObject and destroys the matching object.
    /// </summary>
    public void RemoveObject(MapUnit obj)
    {
        if (subFront.RemoveObject(obj))
        {
            return;
        }
        if (subBack.RemoveObject(obj))
        {
            return;
        }
        for (int i = 0; i < subPanels.Length; i++)
        {
            if (subPanels[i].RemoveObject(obj))
            {
                return;
            }
        }
        RemoveObject(obj.gameObject);
    }

    public void RemoveObject(GameObject obj)
    {
        // The parent must carry a SortedPanel. Only the first matching entry is destroyed and
        // removed.
        SortedPanel panel = obj.transform.parent.GetComponent<SortedPanel>();
        int length = panel.objects.Count;
        for (int i = 0; i < length; ++i)
        {
            if (panel.objects[i].transform.gameObject == obj)
            {
                GameObject.Destroy(panel.objects[i].transform.gameObject);
                panel.objects.RemoveAt(i);
                break;
            }
        }        
    }
}

//====================================================================

namespace TiledMap 
{
	public class MapUnit : MonoBehaviour
	{
		public float depth;
        public DepthObject depthObject;
        public bool staticDepth;

        /// <summary>
        /// Registration happens on Start, so depth must be set before Start to land in the right
        /// bucket.
        /// </summary>
        void Start()
        {
            AddSort();
        }
		
		public void AddSort()
		{
			if(depthObject==null)
			{
				depthObject=MapObjectSort.Singleton.AddObject(this);
                depthObject.depth = depth;
			}
		}
		
		protected virtual void OnDestroy()
		{
			if(depthObject!=null)
			{
				MapObjectSort.Singleton.RemoveObject(this);
			}
		}

        /// <summary>
        /// Only the stored values change here. The bucket and sibling order catch up when
        /// UpdateObjectPanel runs. With staticDepth set, the depth never changes after
        /// registration.
        /// </summary>
        public void SetDepth(float depth)
        {
            if (staticDepth)
            {
                return;
            }
            this.depth = depth;
            if (depthObject != null)
            {
                depthObject.depth = depth;
            }
        }

		public virtual void ResetDepth(int offset=0)
		{ 
            if (staticDepth)
            {
                return;
            }
			// Depth comes from the y of the unit's current local position.
			SetDepth(MapUtil.GetDepthByTransform(transform, 0));
		}

        public virtual void ResetDepth(Map map, int offset = 0)
        {
            if (staticDepth)
            {
                return;
            }
            // Grid-based depth from the map projection, with no extra offset.
            SetDepth(MapUtil.GetDepthByTransform(transform, map, 0, 0));
        }
	}
}
