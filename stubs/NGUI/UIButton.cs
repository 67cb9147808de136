// Stand-in for NGUI's UIButton (NGUI UI toolkit): holds its onClick list and runs it on a click
// (the OnClick message, as NGUI's UICamera sends it); keeps the enabled state and normal sprite.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
    public List<EventDelegate> onClick = new List<EventDelegate>();

    bool mInteractive = true;
    string mNormalSprite;

    /// <summary>False when the component is off or the button was disabled (its collider, in NGUI).</summary>
    public bool isEnabled
    {
        get { return enabled && mInteractive; }
        set { mInteractive = value; }
    }

    /// <summary>The sprite shown when idle; setting it shows it on the UISprite of the button.</summary>
    public string normalSprite
    {
        get { return mNormalSprite; }
        set
        {
            mNormalSprite = value;
            UISprite sprite = GetComponent<UISprite>();
            if (sprite != null) sprite.spriteName = value;
        }
    }

    /// <summary>A click: runs onClick when the button is enabled.</summary>
    public void OnClick()
    {
        if (isEnabled) EventDelegate.Execute(onClick);
    }
}
