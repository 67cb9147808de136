/*
 * Shows one of five sprites chosen by a prefixed icon string, such as "UIBoard:" followed by a
 * sprite name. SetIcon first hides all five, then shows only the one whose prefix matches. A
 * string with an unknown prefix, or one whose sprite is unassigned, leaves the icon blank.
 */
using System;
using UnityEngine;

public class UniIcon : MonoBehaviour
{
    public string iconString;
    public UISprite uiSingleIcon;
    public UISprite uiBoardIcon;
    public UISprite uiBackgroundIcon;
    public UISprite uiRiddle;
    public UISprite uiActivity;

    public UniIcon()
    {
    }

    public void SetIcon(string str, bool makePixelPerfect = false)
    {
        iconString = str;
        if (uiSingleIcon != null)
        {
            uiSingleIcon.gameObject.SetActive(false);
        }
        if (uiBoardIcon != null)
        {
            uiBoardIcon.gameObject.SetActive(false);
        }
        if (uiBackgroundIcon != null)
        {
            uiBackgroundIcon.gameObject.SetActive(false);
        }
        if (uiRiddle != null)
        {
            uiRiddle.gameObject.SetActive(false);
        }
        if (uiActivity != null)
        {
            uiActivity.gameObject.SetActive(false);
        }

        // Each Substring length equals its prefix length (9, 8, 13, 9, 11), so "UIBoard:star" sets
        // uiBoardIcon's sprite to "star". The prefixes all differ, so at most one sprite is shown.
        if (uiSingleIcon != null && str.StartsWith("UISingle:"))
        {
            uiSingleIcon.gameObject.SetActive(true);
            uiSingleIcon.spriteName = str.Substring(9);
            // MakePixelPerfect runs after the sprite name is set, so the size follows the new
            // sprite.
            if (makePixelPerfect)
            {
                uiSingleIcon.MakePixelPerfect();
            }
        }
        if (uiBoardIcon != null && str.StartsWith("UIBoard:"))
        {
            uiBoardIcon.gameObject.SetActive(true);
            uiBoardIcon.spriteName = str.Substring(8);
            if (makePixelPerfect)
            {
                uiBoardIcon.MakePixelPerfect();
            }
        }
        if (uiBackgroundIcon != null && str.StartsWith("UIBackground:"))
        {
            uiBackgroundIcon.gameObject.SetActive(true);
            uiBackgroundIcon.spriteName = str.Substring(13);
            if (makePixelPerfect)
            {
                uiBackgroundIcon.MakePixelPerfect();
            }
        }

        if (uiRiddle != null && str.StartsWith("UIRiddle:"))
        {
            uiRiddle.gameObject.SetActive(true);
            uiRiddle.spriteName = str.Substring(9);
            if (makePixelPerfect)
            {
                uiRiddle.MakePixelPerfect();
            }
        }

        if (uiActivity != null && str.StartsWith("UIActivity:"))
        {
            uiActivity.gameObject.SetActive(true);
            uiActivity.spriteName = str.Substring(11);
            if (makePixelPerfect)
            {
                uiActivity.MakePixelPerfect();
            }
        }
    }
}
