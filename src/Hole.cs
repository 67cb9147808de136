/*
 * Inverts Mask's raycast filter: while active, hits inside its rectangle are rejected, so clicks
 * pass through.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Hole : UnityEngine.UI.Mask
{
	public override bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
	{
		if (!isActiveAndEnabled) 
		{
			return true;
		}
		return !RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
	}
}
