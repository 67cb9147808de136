/*
 * Scatters flower images over walkable cells of the main map. First pass: it marks cells in
 * flower_map, leaving out cells 28 or more rows past the centre row and keeping only about one in
 * five of those 11 to 27 rows past it (Random.Range(0, 5) gives 0 to 4). Second pass: each marked
 * cell gets a random image chosen by how many diagonal neighbours are marked. Three or four marked
 * neighbours pick from images, two pick from sideImages, and fewer pick from edgeImages.
 * Afterwards the entries of `images` are hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class JungleFlower : MonoBehaviour {
	public Image[] images;
    public Image[] sideImages;
    public Image[] edgeImages;
	private bool[,] flower_map;

	private int w, h;
	// Use this for initialization
	void Start () {
		TiledMap.Map map = MapGlobal.MainMap;
		w = map.width;
		h = map.height;
		flower_map = new bool[w,h];

		int imageIndex;
		Vector2 center = new Vector2((map.width - 1) / 2.0f, (map.height - 1) / 2.0f);

		for (int i = 0; i < map.width; ++i)
		{
			for (int j = 0; j < map.height; ++j)
			{
				if (map.routing[i,j])
				{
					if (j - center.y >= 28)
					{
						continue;
					}
					if (j - center.y >= 11 && Random.Range(0, 5) != 0)
					{
						continue;
					}

					flower_map[i,j] = true;
				}
			}
		}

		float x, y;

		int around;
		for (int i = 0; i < map.width; ++i)
		{
			for (int j = 0; j < map.height; ++j)
			{
				if (flower_map[i,j])
				{
					x = i - center.x;
					y = j - center.y;

					around = GetAroundNum(i, j);
                    GameObject go;

                    if (around >= 3)
                    {
                        imageIndex = Random.Range(0, 10000) % images.Length;
					    go = GameObject.Instantiate(images[imageIndex].gameObject) as GameObject;
                    }
                    else if(around >= 2)
                    {
                        imageIndex = Random.Range(0, 10000) % sideImages.Length;
					    go = GameObject.Instantiate(sideImages[imageIndex].gameObject) as GameObject;
                    }
                    else
                    {
                        imageIndex = Random.Range(0, 10000) % edgeImages.Length;
					    go = GameObject.Instantiate(edgeImages[imageIndex].gameObject) as GameObject;
                    }


					go.transform.SetParent(images[0].transform.parent);

					// Random.Range(0, 30) gives 0 to 29, so the scale runs from 0.92 to 1.21.
					float size = 1.0f + (Random.Range(0, 30) / 100.0f - 0.08f);
					go.transform.localScale = new Vector3(size, size, 1);

					// Random jitter of -10 to 9 units on each axis.
					float x1 = Random.Range(0, 20) - 10;
					float y1 = Random.Range(0, 20) - 10;

					// Isometric projection around the centre: fx = (x - y) * tilewidth / 2 and fy
					// = -(x + y) * tileheight / 2. For example, with x = 1, y = 0 and tilewidth
					// 64, fx is 32.
					float fx = x * map.tilewidth / 2 - y * map.tilewidth / 2;
					float fy = -x * map.tileheight / 2 - y * map.tileheight / 2;

					go.transform.localPosition = new Vector3(fx + x1, fy + y1);
					go.name = "Flower(" + i + "," + j + ")";
				}
			}
		}

		for (int i = 0; i < images.Length; ++i)
		{
			images[i].gameObject.SetActive(false);  
		}
	}

	int GetAroundNum(int i, int j)
	{
		// Counts only the four diagonal neighbours, so the result is 0 to 4; the bounds checks
		// skip cells outside the map.
		int num = 0;

		if (i > 0)
		{
			if (j > 0 && flower_map[i-1,j-1])
			{
				num++;
			}

			if (j < h-1 && flower_map[i-1,j+1])
			{
				num++;
			}
		}

		if (i < w-1)
		{
			if (j > 0 && flower_map[i+1,j-1])
			{
				num++;
			}
			
			if (j < h-1 && flower_map[i+1,j+1])
			{
				num++;
			}
		}

		return num;
	}
}
