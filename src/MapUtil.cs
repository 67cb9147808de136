/*
 * Static helpers that decode base64 text to bytes, clone or create child objects, and compute sort
 * depths. A depth is either a plain value from the y position or a grid-based value from
 * Map.GetGridPos. SortMapObject recomputes the depth of each MapUnit among a transform's direct
 * children.
 */
using UnityEngine;
using TiledMap;

public class MapUtil
{
    public static byte[] Base64ToByteArray(string str)
    {
        // Characters outside the base64 alphabet add nothing, so whitespace and line breaks are
        // skipped. '=' adds 0, so padding decodes to zero bytes instead of being trimmed.
        System.Collections.Generic.List<int> outvalue = new System.Collections.Generic.List<int>();
        int i;
        // 解码 := 数组保存每四个字符相应对应八个图素的位数，= 符号表示那四个字符对应多少八个字符
        for (i = 0; i < str.Length; ++i)
        {
            if (str[i] >= 'A' && str[i] <= 'Z')
            {
                outvalue.Add((int)str[i] - (int)'A');
            }
          
            if (str[i] >= 'a' && str[i] <= 'z')
            {
                outvalue.Add((int)str[i] - (int)'a' + 26);
            }

            if (str[i] >= '0' && str[i] <= '9')
            {
                outvalue.Add((int)str[i] - (int)'0' + 52);
            }
            // +用62表示，/用63表示,=用0表示
            if (str[i] == '+')
            {
                outvalue.Add(62);
            }
            if (str[i] == '/')
            {
                outvalue.Add(63);
            }
            if (str[i] == '=')
            {
                outvalue.Add(0);
            }
        }
        // Only whole groups of four symbols are decoded: 10 symbols give 10/4*3 = 6 bytes, and the
        // last two symbols are dropped.
        byte[] barray = new byte[outvalue.Count / 4 * 3]; // 这里表示字节的个数
        int j = 0;
        for (i = 0; i < barray.Length; i += 3)
        {
            // Four 6-bit values pack into three bytes. The first byte holds all 6 bits of value 0
            // plus the top 2 bits of value 1, the second holds the low 4 bits of value 1 plus the
            // top 4 of value 2, and the third holds the low 2 bits of value 2 plus all of value 3.
            barray[i] = (byte)(outvalue[j] << 2 | (outvalue[j + 1] & 0x30) >> 4);
            barray[i + 1] = (byte)((outvalue[j + 1] & 0x0f) << 4 | (outvalue[j + 2] & 0x3c) >> 2);
            barray[i + 2] = (byte)((outvalue[j + 2] & 0x03) << 6 | outvalue[j + 3]);
            j += 4;
        }
        return barray;
    }
    /************************************************************************/
    /* 复制物体                                                                     */
    /************************************************************************/
	public static GameObject CopyObject(GameObject copyObj, Transform parent)
	{
		GameObject instance = GameObject.Instantiate(copyObj) as GameObject;
		instance.transform.parent = parent;
		// Setting the world position after reparenting keeps the clone where the source is on
		// screen, whatever the new parent's transform.
		instance.transform.position = copyObj.transform.position;
		instance.transform.localScale = copyObj.transform.localScale;
		return instance;
	}

	public static GameObject NewObject(Transform parent, string name)
	{
		GameObject obj = new GameObject();
		obj.transform.parent = parent;
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localScale = Vector3.one;
		obj.name = name;

		return obj;
	}

    public static int GetDepthByTransform(Transform trans, int offsetY = 0)
    {
        // The cast truncates before the multiply: y 12.7 becomes -(12)*10 = -120. Higher objects
        // get lower depths, which sort earlier.
        return -(int)(trans.localPosition.y + offsetY) * 10;
    }

    public static int GetDepthByPosition(Vector3 pos)
    {
        return -(int)(pos.y) * 10;
    }

    public static float GetDepthByTransform(Transform trans, Map map, int offsetX = 0, int offsetY = 0)
    {
        // The offsets passed in are applied to the position before it is converted.
        return GetDepthByPosition(trans.localPosition, map, offsetX, offsetY);
    }

    public static float GetDepthByPosition(Vector3 pos, Map map, int offsetX = 0, int offsetY = 0)
    {
        Vector2 p;
        // With no offset, the position goes through unchanged, so the sum is skipped.
        if (offsetX == 0 && offsetY == 0)
        {
            p = map.GetGridPos(pos);
        }
        else
        {
            p = map.GetGridPos(pos + new Vector3(offsetX, offsetY));
        }
        // The grid x dominates and y only adds a small fraction: grid (3, 5) gives 300.005.
        // Objects sort by column first, then by row within a column.
        return p.x * 100 + p.y / 1000;
    }

	public static void SortMapObject(Transform parent, int offset)
	{
		// Only direct children are visited, and those without a MapUnit are skipped.
		for(int i=0;i<parent.childCount;i++)
		{
			MapUnit mapUnit=parent.GetChild(i).GetComponent<MapUnit> ();
			if(mapUnit!=null)
			{
				mapUnit.ResetDepth(offset);
			}
		}
	}
}
