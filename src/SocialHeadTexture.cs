using UnityEngine;

/// <summary>
/// A player's head picture in a window: a spinner while the picture downloads, then the picture, or
/// one of the built-in head sprites (e.g. "Head1") when there is none. The widgets are set on the
/// prefab; hasDestroyed tells late downloads that the head is gone.
/// </summary>
public class SocialHeadTexture : MonoBehaviour
{
	public UITexture headTexture;
	public UISprite headSprite;
	public GameObject loading;

	public bool hasDestroyed;

	public void StartLoadingHead()
	{
		SetActive(loading, true);
	}

	public void EndLoadingHead(Texture2D texture)
	{
		SetActive(loading, false);
		if (texture == null)
		{
			return;
		}
		if (headTexture != null)
		{
			headTexture.mainTexture = texture;
		}
		SetActive(headTexture, true);
		SetActive(headSprite, false);
	}

	public void TryDisplayHead(string spriteName)
	{
		SetActive(loading, false);
		if (headSprite != null)
		{
			headSprite.spriteName = spriteName;
		}
		SetActive(headSprite, true);
		SetActive(headTexture, false);
	}

	public void HideImg()
	{
		SetActive(headTexture, false);
		SetActive(headSprite, false);
		SetActive(loading, false);
	}

	void OnDestroy()
	{
		hasDestroyed = true;
	}

	private static void SetActive(Component widget, bool active)
	{
		if (widget != null)
		{
			widget.gameObject.SetActive(active);
		}
	}

	private static void SetActive(GameObject go, bool active)
	{
		if (go != null)
		{
			go.SetActive(active);
		}
	}
}
