/*
 * Holds a free-text description string on a map object.
 */
using UnityEngine;

[AddComponentMenu("Game/Map/ObjectDescribe")]
public class ObjectDescribe : MonoBehaviour {
    public string desc;
}
