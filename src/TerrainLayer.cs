/*
 * Streams full terrain textures one at a time, replacing the low-resolution mini images. At most
 * one ResourceRequest is in flight. The load order comes from InitLoadIndex, starting with the
 * patch under the main role. Until NofityMapResLoadFinish is called, only the first two patches
 * load. After the last one loads, unused assets are unloaded and MapGlobal is notified.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class TerrainLayer : MonoBehaviour {
	public RectTransform rect;
	public RawImage[] images;
	public RawImage[] miniImage;
	public int w;
	public int h;
	public int tileSpace;

	int curLoadIndex = -1;
	bool allLoaded = false;
	ResourceRequest rr = null;
	int[] loadIndex;
	private bool mapResloadFinish = false;
	// Use this for initialization
	void Start () {
		MapGlobal.TerrainLayer = this;
	}

	void Update()
	{
		UpdateLoading();
	}
	
	void UpdateLoading()
	{
		if (allLoaded)
		{
			return;
		}

		if (!allLoaded && rr == null)
		{
			if (curLoadIndex == -1)
			{
				InitLoadIndex();
				curLoadIndex = 0;
			}
			if (!mapResloadFinish)
			{
				if (curLoadIndex > 1)
				{
					return;
				}
			}
			if (curLoadIndex == loadIndex.Length)
			{
				allLoaded = true;
				Resources.UnloadUnusedAssets();
				MapGlobal.TerrainLayerLoadFinished();
			}
			else 
			{
				int index = loadIndex[curLoadIndex];
				// Builds the path from row and column: index 5 with w = 4 gives row 5/4+1 = 2 and
				// column 5%4+1 = 2, so "Map/Atlas/Terrain2-2".
				rr = Resources.LoadAsync<Texture>(
					String.Format("Map/Atlas/Terrain{0}-{1}", (index / w) + 1, (index % w) + 1)
				);
			}
			
		}
		
		// This can run in the same frame the request was started. A finished load shows the full
		// image, destroys its mini image and moves on.
		if (rr != null && rr.isDone)
		{
			int index = loadIndex[curLoadIndex];
			images[index].texture = rr.asset as Texture;
			images[index].gameObject.SetActive(true);
			Destroy(miniImage[index].gameObject);
			rr = null;
			curLoadIndex++;
		}
	}

	void InitLoadIndex()
	{
		//  init index
		Vector3 rolePos = MapGlobal.MainRole.transform.localPosition;
		int basePatch = 0;
		Vector2 point;
		for (int i = 0; i < miniImage.Length; ++i)
		{
			point = miniImage[i].transform.localPosition;
			
			// Picks the first mini image whose tileSpace square, spanning right and down from its
			// position, contains the role. If none matches, patch 0 is used.
			if (rolePos.x >= point.x && 
			    rolePos.x <= point.x + tileSpace && 
			    rolePos.y >= point.y - tileSpace && 
			    rolePos.y <= point.y)
			{
				basePatch = i;
				break;
			}
		}

		loadIndex = new int[8];

		int insert = 2;
		loadIndex[0] = basePatch;
		int x = basePatch % w;
		int y = basePatch / w;

		if (y == 0)
		{
			// The second entry is the patch one row below in the top row, and one row above
			// otherwise.
			loadIndex[1] = basePatch + w;
		}
		else {
			loadIndex[1] = basePatch - w;
		}

		int tempX;
		// Walks outward column by column, left then right, pairing each patch with the index 4
		// away. For example, w = 4 and basePatch 1 give [1, 5, 0, 4, 2, 6, 3, 7].
		for (int i = 1; i <= w; ++i)
		{
			for (int j = -1; j <= 1; j += 2)
			{
				tempX = x + i * j;
				if (tempX < 0 || tempX >= w) 
				{
					continue;
				}
				loadIndex[insert] = tempX + y * w;

				if (y == 0)
				{
					loadIndex[insert + 1] = loadIndex[insert] + 4;
				}
				else 
				{
					loadIndex[insert + 1] = loadIndex[insert] - 4;
				}

				insert += 2;
            }
		}
        insert = 0;
    }

    public void NofityMapResLoadFinish()
    {
        // Lifts the two-patch limit in UpdateLoading.
        mapResloadFinish = true;
    }
}
