/*
 * An isometric tile map that converts between grid coordinates and local positions with a diamond
 * projection centred on the middle of the width by height grid. It loads a walkability grid from a
 * text resource, where '0' marks a walkable cell. On Start, each grid in the object layers gets a
 * MapUnit with a computed depth. Start runs InitData first because the projection vectors and
 * centre point it sets are read by GetGridPos, which AddSortObject relies on through MapUtil.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
namespace TiledMap
{
	[AddComponentMenu("TiledMap/Map")]
	public class Map : MonoBehaviour
	{
        public int width;//地图格子数
        public int height;
		public int logicWidth;
		public int logicHeight;

        public int tilewidth;//每个格子的大小
        public int tileheight;

        public int centerX;//开头空开的格子数
        public int centerY;

        public Transform terrainLayerTrans;
        public Transform objLayerTrans;
        public List<GameObject> terrainLayers=new List<GameObject>();
        public List<Layer> objLayers=new List<Layer>();

        public string routingFileName;//路点的文件名
        [NonSerialized]
        public bool[,] routing;//路点信息

        private Vector2 xvec;
        private Vector2 yvec;
        private Vector2 centerPoint;

        protected void Start()
        {
            InitData();
            LoadRoutingData();
			AddSortObject();
		}

        public void InitData()
        {
            // These are integer divisions, so an odd tile size loses half a pixel. One step in x
            // moves half a tile right and half down, and one step in y moves half a tile left and
            // half down.
            xvec = new Vector2(tilewidth / 2, -tileheight / 2);
            yvec = new Vector2(-tilewidth / 2, -tileheight / 2);
            // For width 5 the centre is 2.0, so grid (2, 2) maps to the local origin.
            centerPoint = new Vector2((width-1)  / 2.0f, (height-1) / 2.0f); 
        }

        public void LoadRoutingData()
        {
            string fileName = "Map/routing";
            if (!string.IsNullOrEmpty(routingFileName))
            {
                fileName = "Map/" + routingFileName;
            }
            // 加寻路数据
            string data = Resources.Load<TextAsset>(fileName).text;
            string[] lines = data.Split('\n');
            // Rows are text lines and columns are characters. The width comes from the first line
            // only, so shorter lines leave their remaining cells false and longer lines are cut
            // off. A trailing newline adds an empty row that is all unwalkable.
            logicWidth = lines[0].Length;
            logicHeight = lines.Length;
            routing = new bool[logicWidth, logicHeight];
            for (int i = 0; i < logicHeight; i++)
            {
                for (int j = 0; j < logicWidth&&j<lines[i].Length; j++)
                {
                    routing[j, i] = (lines[i][j] == '0' );
                }
            }
        }

        public Vector3 GetGridTransformPos(Vector2 pos)
        {
            // centerX and centerY are added first, so callers pass coordinates counted past the
            // leading blank cells.
            return _GetGridTransformPos((Vector2)new Vector3(pos.x + centerX, pos.y + centerY));
        }
        
        private Vector3 _GetGridTransformPos(Vector2 pos)
        {
            pos -= centerPoint;
            // With tiles 64 by 32, a centred grid offset of (1, 0) gives local (32, -16).
            float x = pos.x * tilewidth / 2.0f - pos.y * tilewidth / 2.0f;
            float y = -pos.x * tileheight / 2.0f - pos.y * tileheight / 2.0f;
            return new Vector3(x, y);
        }
        
        public Vector2 GetGridPos(Transform trans)
        {
            return GetGridPos(trans.localPosition);
        }

         /// <summary>
         /// This is the inverse projection and returns fractional raw grid indices, where centerX
         /// and centerY are not subtracted. The point is taken relative to grid (0, 0), then split
         /// along the two axis directions by intersecting lines.
         /// </summary>
         public Vector2 GetGridPos(Vector3 pos)
        {
            Vector2 point = (Vector2)pos;
            Vector2 offset = (Vector2)_GetGridTransformPos(new Vector2(0, 0));
            point -= offset;
            // 写一个通用的算法，由于Y轴固定为0，该方法仅对左上角或右下角相同情况下能用
            float a_1 = xvec.y / xvec.x;
            float a_2 = yvec.y / yvec.x;
            Vector2 result = new Vector2();
            // Trace with tiles 64 by 32 and point (32, -16): a_1 = -0.5 and a_2 = 0.5. Here b = 0,
            // the intersection has x 0, so y = 0. The second b = -32, the intersection has x 32,
            // and 32/32 gives x = 1, which recovers grid (1, 0).
            float b = GetParallel(point, a_1);
            Vector2 pt = GetInsect(a_1, b, a_2);
            result.y = pt.x / yvec.x;
            b = GetParallel(point, a_2);
            result.x = GetInsect(a_2, b, a_1).x / xvec.x;
            return result;
        }

        private float GetParallel(Vector2 p, float a)
        {
            return p.y - a * p.x;
        }

        private Vector2 GetInsect(float a1, float b1, float a2)
        {
            // The two slopes have opposite signs under this projection, so a2 - a1 is nonzero
            // while tileheight is nonzero.
            float x = b1 / (a2 - a1);
            float y = x * a2;
            return new Vector2(x, y);
        }
        // 路点是否在地图上
       public bool PositionInMap(int x, int y)
        {
            // These bounds are on raw routing indices, after the centre offset has been added.
            return x >= 0 && y >= 0 && x < logicWidth && y < logicHeight;
        }

        public bool IsInRouting(int x, int y)
        {
            x += centerX;
            y += centerY;
            if (!PositionInMap(x, y))
            {
                return false;
            }
            else if (!routing[x, y])
            {
                return false;
            }
            else
            {
                return true;
            }
        }
		
		public void AddSortObject()
		{
            Map map = GetComponent<Map>();
			for(int i=0;i<map.objLayers.Count;i++)
			{
				Layer layer=map.objLayers[i];
				for(int j=0;j<layer.Grids.Count;j++)
				{
					Grid grid=layer.Grids[j];
					MapUnit mapUnit= grid.gameObject.AddComponent<MapUnit>();
                    // The config flag chooses between a grid-based depth sampled half a tile right
                    // and half a tile below each grid and a plain y-based depth half a tile below
                    // it.
                    if (CustomConfig.BuildingDepth45)
                    {
                        mapUnit.depth = MapUtil.GetDepthByTransform(grid.transform, map, map.tilewidth / 2, -map.tileheight / 2);
                    }
                    else
                    {
                        mapUnit.depth = MapUtil.GetDepthByTransform(grid.transform, -map.tileheight / 2);
                    }
					
				}
			}
		}
	}
}
