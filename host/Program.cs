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
        // The cloud setting points at the stand-in server on this machine.
        Environment.SetEnvironmentVariable("CASTLE_CLOUD_URL", CloudServer.Server.Start());
        BuildFirstScene();
        FrameLoop.Run(frames);
        FrameLoop.SendApplicationQuit();
        CloudServer.Server.Stop();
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
        camera.AddComponent<Camera>().orthographic = true;
        camera.AddComponent<UnityStandardAssets.ImageEffects.Blur>();
        camera.AddComponent<CameraFilterPack_FX_EarthQuake>();

        new GameObject("LoadingHead");
        new GameObject("LoadingBar").AddComponent<UISprite>();
        // The scene's settings objects wake before the launcher, as they stand before it on GlobalObject.
        GameObject global = new GameObject("GlobalObject");
        global.AddComponent<GameEnviroment>();
        global.AddComponent<CastleEnviroment>();
        CloudInitializing cloud = global.AddComponent<CloudInitializing>();
        cloud.AppID = "castle";
        cloud.AppKey = "castle";
        global.AddComponent<CastleAppLauncher>();
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }
}
