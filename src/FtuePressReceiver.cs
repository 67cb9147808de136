/*
 * On click, if this component is enabled, it finds the window that encloses it and reports that
 * window's name to FtueManager. If no window is found, it logs a message instead.
 */
using System;
using UnityEngine;

public class FtuePressReceiver : MonoBehaviour
{
    public Action OnPressFunc;
    public FtuePressReceiver()
    {
    }
    public void OnClick()
    {
        if (!this.enabled)
        {
            return;
        }
        Transform window = UIToolkits.FindWindow(base.gameObject.transform);
        if (window != null)
        {
            // Unity adds "(Clone)" to instantiated objects, so a window named "ShopWindow(Clone)"
            // is reported as "ShopWindow".
            FtueManager.Instance.OnPress(window.name.Replace("(Clone)", string.Empty));
        }
        else
        {
            Debug.Log("Ftue 没有配置在Window上!");
        }
    }
}
