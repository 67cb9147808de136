/*
 * Captures the full screen as a JPG inside a coroutine. It waits for the end of the frame so that
 * ReadPixels copies the finished frame, then passes the bytes to the callback and destroys the
 * texture.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 游戏截图工具类
/// </summary>
public class GameScreenshot : MonoBehaviour {

    public static GameScreenshot Instance;
	public GameScreenshot()
	{
		Instance = this;
	}
	public IEnumerator Screenshot(System.Action<byte[]> callback)
	{
		Rect region = new Rect(0, 0, Screen.width, Screen.height);
		
		Texture2D _Image = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		
		yield return new WaitForEndOfFrame();
		_Image.ReadPixels(region, 0, 0);
		_Image.Apply();
		
		byte[] bytes = _Image.EncodeToJPG();
		Destroy(_Image);
		callback(bytes);
	}
}
