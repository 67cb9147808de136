/*
 * Sends three specific item prefabs to the 'mimaxiang' bone whatever bone was requested, and
 * rotates them to (0,-90,-90) degrees after the base class attaches them. Other prefabs go to the
 * requested bone unchanged.
 */
using UnityEngine;

public class Role3DRenderSpaceMainRole : Role3DRenderSpace
{
    public override GameObject LoadItem(GameObject prefab, string boneName, float showTime = 0, System.Action finishCb = null)
    {
        if (prefab.name == "minigangqin" || prefab.name == "hezi" || prefab.name == "jiangbei")
        {
            GameObject instance= base.LoadItem(prefab, "mimaxiang", showTime, finishCb);
            instance.transform.localRotation = Quaternion.Euler(0, -90, -90);
            return instance;
        }
        return base.LoadItem(prefab, boneName, showTime, finishCb);
    }
}
