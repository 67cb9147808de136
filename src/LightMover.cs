/*
 * Moves this object along WindDirction by that many units per second, independent of frame rate.
 */
using UnityEngine;

public class LightMover : MonoBehaviour
{
    public Vector3 WindDirction = new Vector3(10f, 10f, 10f);
    public LightMover()
    {
    }
    void Start()
    {
    }
    void Update()
    {
		transform.position += WindDirction*Time.deltaTime;
    }
}
