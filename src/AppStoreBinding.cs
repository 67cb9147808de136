/*
 * Opens the given URL through Unity, used to send the player to a store comment page.
 */
using UnityEngine;
/// <summary>
/// android平台发布游戏路径为google play,越狱平台为cydia
/// </summary>
public class AppStoreBinding : MonoBehaviour {
    public static void GotoComment(string url) {
        Application.OpenURL(url);
    }
}
