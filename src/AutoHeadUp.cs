/*
 * Each frame, sets this object's local rotation to the negative of its parent's local z angle,
 * keeping it upright.
 */
using UnityEngine;

public class AutoHeadUp : MonoBehaviour
{
    public AutoHeadUp()
    {
    }
    void Start()
    {
    }
    void Update()
    {
        this.transform.localRotation = Quaternion.Euler(0f, 0, -this.transform.parent.localEulerAngles.z);
    }
}
