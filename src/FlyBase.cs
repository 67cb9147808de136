/*
 * Base for flying UI elements. SetTp converts world positions into the tween's local space by
 * moving the tween's own transform to each point and reading back localPosition. It fills the
 * tween's from and to this way, then parks the tween and every extra transform at the start point.
 */
using UnityEngine;

public abstract class FlyBase : MonoBehaviour
{
    public TweenPosition tp;
    public Transform[] otherTrans;

	public void SetTp(Transform from, Transform to)
	{
	    tp.transform.position = from.position;
	    tp.from = tp.transform.localPosition;
	    tp.transform.position = to.position;
	    tp.to = tp.transform.localPosition;
	    tp.transform.localPosition = tp.from;

        for (int i = 0; i < otherTrans.Length; ++i)
        {
            otherTrans[i].localPosition = tp.transform.localPosition;
        }
	}

    /// <summary>
    /// Here the destination is taken as already in the tween's local space and copied directly.
    /// </summary>
    public void SetTp(Transform from, Vector3 to)
    {
        tp.transform.position = from.position;
        tp.from = tp.transform.localPosition;
        tp.to = to;
        tp.transform.localPosition = tp.from;

        for (int i = 0; i < otherTrans.Length; ++i)
        {
            otherTrans[i].localPosition = tp.transform.localPosition;
        }
    }
}
