using System;
using UnityEngine;

// Does what Unity does before the game's code runs: builds the first scene's objects that the start
// code looks up by name, puts CastleAppLauncher on GlobalObject, then runs the frame loop.
public static class Program
{
    public static int Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : 600;
        Screen.SetResolution(1280, 720, true);
        BuildFirstScene();
        FrameLoop.Run(frames);
        FrameLoop.SendApplicationQuit();
        Debug.Log("host: frame loop ended");
        return 0;
    }

    // The first scene: the global object, the NGUI roots with their cameras and anchor, and the
    // loading bar that the start code finds by name.
    public static void BuildFirstScene()
    {
        GameObject uiRoot = new GameObject("NGUIRootUI");
        uiRoot.AddComponent<UIRoot>();
        GameObject cameraUI = Child(uiRoot, "CameraUI");
        cameraUI.AddComponent<Camera>().orthographic = true;
        cameraUI.AddComponent<UICamera>();
        Child(uiRoot, "CenterAnchor");

        GameObject gameArea = new GameObject("NGUIRootGameArea");
        gameArea.AddComponent<UIRoot>();
        GameObject camera = Child(gameArea, "Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>().orthographic = true;

        new GameObject("LoadingHead");
        new GameObject("LoadingBar").AddComponent<UISprite>();
        new GameObject("GlobalObject").AddComponent<CastleAppLauncher>();
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }
}
