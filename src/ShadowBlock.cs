/*
 * Clones a template object as a sibling with matching local scale, keeping its transform and Body
 * sprite.
 */
using UnityEngine;

public class ShadowBlock
{
	public GameObject gameObject;
	public Transform transform;
	public UISprite body;

	public ShadowBlock(GameObject obj){
		gameObject = GameObject.Instantiate (obj) as GameObject;
		transform = gameObject.transform;
		transform.parent = obj.transform.parent;
		// Assigning the parent keeps world scale, so the template's local scale is copied
		// afterwards to match.
		transform.localScale = obj.transform.localScale;
		body = UIToolkits.FindComponent<UISprite> (transform,"Body");
	}
	public void SetActive(bool b){
		gameObject.SetActive (b);
	}
}
