/*
 * Hands its images to MapMaskManager on start and clears the mask with null on destroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class GroundMask : MonoBehaviour {
	public RawImage[] images;

    // Use this for initialization
    void Start () {
		SingletonClass<MapMaskManager>.Singleton.SetMask(images);

    }

	void OnDestroy()
	{
		SingletonClass<MapMaskManager>.Singleton.SetMask(null);
	}
}
