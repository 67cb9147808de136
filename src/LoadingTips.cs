/*
 * At start, fills this object's UILabel with the localized "TipsTxt" text followed by one tip from
 * "LoadingTip1" to "LoadingTip7", picked at random.
 */
using System;
using UnityEngine;

public class LoadingTips : MonoBehaviour
{
    public LoadingTips()
    {
    }
    void Start()
    {
        UILabel component = base.GetComponent<UILabel>();
        if (component != null)
        {
            component.gameObject.SetActive(true);
            // Int Range excludes 8, so the key suffix is 1 to 7.
            component.text = Localization.Get("TipsTxt") + Localization.Get("LoadingTip" + UnityEngine.Random.Range(1, 8));
        }
    }
}
