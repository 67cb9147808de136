/*
 * Hides and shows a map UI image based on whether its edges overlap a window around the map view.
 * Start finds the image and stores its offset and its edges relative to the pivot. Each frame,
 * Update moves those edges by the map drag offset divided by zoom. It then sets the image's
 * enabled flag only when the visibility has to change.
 */
using UnityEngine;

public class MapVisibleOptimizedObject : MonoBehaviour {
	[System.NonSerialized]
	public float left;
	[System.NonSerialized]
	public float right;
	[System.NonSerialized]
	public float top;
	[System.NonSerialized]
	public float bottom;
	[System.NonSerialized]
	public bool visible = true;

	MonoBehaviour image;
	Vector3 position;//相对父节点的位置
	bool active = false;//是否激活
	float pivot_left;
	float pivot_right;
	float pivot_top;
	float pivot_bottom;

	void Start ()
	{
		image = GetComponent<UnityEngine.UI.RawImage> ();
		if(image == null)
		{
		    image = GetComponent<UnityEngine.UI.Image> ();
        }

		if(image != null)
		{
		    RectTransform rect1 = GetComponent<RectTransform> ();
		    if(rect1 != null)
		    {
		    	active = true;
			    Vector2 pos2 = transform.parent.localPosition;
			    position = rect1.anchoredPosition + pos2;

			    Rect rt = rect1.rect;
			    // Edges are measured from the pivot: width 100 with pivot x 0.5 gives left -50 and
			    // right 50.
			    pivot_left = -rt.width * rect1.pivot.x;
			    pivot_right = -rt.width * rect1.pivot.x + rt.width;
			    pivot_bottom = -rt.height * rect1.pivot.y;
			    pivot_top = -rt.height * rect1.pivot.y + rt.height;
		    }
		}
		else
		{
		    // If this object has no image, the image is a child named Image, so this object's own
		    // local position is added as well.
		    image = transform.FindChild<UnityEngine.UI.Image> ("Image");
		    if(image != null)
		    {
		        RectTransform rect = (image as UnityEngine.UI.Image).GetComponent<RectTransform> ();

		    	active = true;
			    Vector2 pos2 = transform.parent.localPosition;
				Vector2 pos3 = transform.localPosition;
			    position = rect.anchoredPosition + pos2 + pos3;

			    Rect rt = rect.rect;
			    pivot_left = -rt.width * rect.pivot.x;
			    pivot_right = -rt.width * rect.pivot.x + rt.width;
			    pivot_bottom = -rt.height * rect.pivot.y;
			    pivot_top = -rt.height * rect.pivot.y + rt.height;
		    }
		}
	}

	void Update ()
	{
		if(active == false) return;

		float zoom = MapGlobal.MapDrag.zoom;

		// A drag of 200 at zoom 2 moves the edges by 100.
		float _diff = MapGlobal.MapDrag.position.x / zoom;
		left = position.x + _diff + pivot_left;
		right = position.x + _diff + pivot_right;

		_diff = MapGlobal.MapDrag.position.y / MapGlobal.MapDrag.zoom;
		bottom = position.y + _diff + pivot_bottom;
		top = position.y + _diff + pivot_top;

		// Half a screen plus a 50% margin, in unzoomed units.
		float w = MapGlobal.MapDrag.screenHalfWidth / zoom * 1.5f;
		float h = MapGlobal.MapDrag.screenHalfHeight / zoom * 1.5f;

		if(visible)
		{
		    if(MapGlobal.Instance.VisibleOptimize)
		    {
		    	if(right < -w || left > w || top < -h || bottom > h)
		    		SetVisible(false);
		    }
		}	
		else
		{
		    // Turning the optimization off shows hidden images again.
		    if(MapGlobal.Instance.VisibleOptimize == false)
		    	SetVisible(true);

		    if(right >= -w && left<= w && top >= -h && bottom <= h)
		    	SetVisible(true);
		}
	}

	void SetVisible(bool b)
	{
	    // Only the image component is switched off, so Update keeps running and can show it again.
	    image.enabled = b;
	    visible = b;
	}
}
