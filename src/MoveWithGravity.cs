/*
 * Moves the object against the device tilt reported by Input.acceleration. It eases toward that
 * target and clamps x to between -Width and Width, and y to between -Down and Up. With bScale set,
 * Start first enlarges the UISprite by the full travel range on each axis.
 */
using UnityEngine;

public class MoveWithGravity : MonoBehaviour
{
    public bool bInvert;
    public float MoveSpeed = 100f;
    public float Width = 100f;
    public float Up = 100f;
    public float Down = 100f;
    public bool bScale = true;
    public MoveWithGravity()
    {
    }
    void Start()
    {
        if (this.bScale)
        {
            UISprite component = base.GetComponent<UISprite>();
            if (component != null)
            {
                // The cast comes before the doubling, so a Width of 100.7 adds 200 pixels.
                component.width += (int)this.Width * 2;
                component.height += (int)(this.Up + this.Down);
            }
        }
    }
    void Update()
    {
        // Example: with acceleration.x at 0.5 and Width 100, d is 50 and the target x is -50.
        float d = Input.acceleration.x * this.Width;
        float d2 = Input.acceleration.y * this.Up;
        if (this.bInvert)
        {
            // Inverting flips the target, so the object moves with the tilt.
            d = -d;
            d2 = -d2;
        }
        // Each frame moves a fraction of the remaining distance, about 1/6 at 60 fps. Mathf.Lerp
        // clamps t to 1 on long frames.
        float num = Mathf.Lerp(base.transform.localPosition.x, -d, Time.deltaTime * 10f);
        float num2 = Mathf.Lerp(base.transform.localPosition.y, -d2, Time.deltaTime * 10f);
        // Clamping is applied after smoothing, so the object never goes past the range the
        // enlarged sprite covers.
        if (num > this.Width)
        {
            num = this.Width;
        }
        if (num < -this.Width)
        {
            num = -this.Width;
        }
        if (num2 > this.Up)
        {
            num2 = this.Up;
        }
        if (num2 < -this.Down)
        {
            num2 = -this.Down;
        }
        base.transform.localPosition = new Vector3(num, num2, base.transform.localPosition.z);
    }
}
