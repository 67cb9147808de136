using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Does what Unity does before the game's code runs: builds the first scene's objects that the start
// code looks up by name, puts CastleAppLauncher on GlobalObject, then runs the frame loop. When the
// game loads the Map scene, it builds that scene's objects the same way.
public static class Program
{
    public static int Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : 600;
        Screen.SetResolution(1280, 720, true);
        // A cloud setting given is kept (empty: offline); with none, it points at the stand-in server on this machine.
        bool standIn = Environment.GetEnvironmentVariable("CASTLE_CLOUD_URL") == null;
        if (standIn) Environment.SetEnvironmentVariable("CASTLE_CLOUD_URL", CloudServer.Server.Start());
        BuildFirstScene();
        FrameLoop.Run(frames);
        FrameLoop.SendApplicationQuit();
        if (standIn) CloudServer.Server.Stop();
        Debug.Log("host: frame loop ended");
        return 0;
    }

    // The first scene: the global object, the NGUI roots with their cameras and anchor, and the
    // loading bar that the start code finds by name.
    public static void BuildFirstScene()
    {
        // Each NGUI root is scaled so that its 720 units of height fill its camera's two.
        GameObject uiRoot = new GameObject("NGUIRootUI");
        uiRoot.AddComponent<UIRoot>();
        uiRoot.transform.localScale = Vector3.one * (2f / 720);
        Camera cameraUI = Child(uiRoot, "CameraUI").AddComponent<Camera>();
        cameraUI.orthographic = true;
        cameraUI.orthographicSize = 1;
        cameraUI.gameObject.AddComponent<UICamera>();
        Child(uiRoot, "CenterAnchor");

        GameObject gameArea = new GameObject("NGUIRootGameArea");
        gameArea.AddComponent<UIRoot>();
        gameArea.transform.localScale = Vector3.one * (2f / 720);
        Camera camera = Child(gameArea, "Camera").AddComponent<Camera>();
        camera.orthographic = true;
        camera.orthographicSize = 1;
        camera.gameObject.AddComponent<UnityStandardAssets.ImageEffects.Blur>();
        camera.gameObject.AddComponent<CameraFilterPack_FX_EarthQuake>();
        // Beside the game area (made under the game root's CenterAnchor): the fly effects' templates, hidden.
        GameObject flyPanel = Child(Child(gameArea, "CenterAnchor"), "FlyPanel");
        FishEffect fish = Child(flyPanel, "FishEffect").AddComponent<FishEffect>();
        fish.flyimg = Child(fish.gameObject, "FlyImg").AddComponent<UISprite>();
        fish.anim = fish.gameObject.AddComponent<Animator>();
        fish.gameObject.AddComponent<TweenPosition>();
        fish.gameObject.AddComponent<TweenScale>();
        fish.gameObject.AddComponent<TweenRotation>();
        fish.gameObject.SetActive(false);
        Child(flyPanel, "FishEffectPool");
        GameObject flyObj = Child(flyPanel, "FlyObj");
        Child(flyObj, "UIGameElement").AddComponent<UISprite>();
        Child(flyObj, "UISingle").AddComponent<UISprite>();

        new GameObject("LoadingHead");
        new GameObject("LoadingBar").AddComponent<UISprite>();
        // The scene's settings objects wake before the launcher, as they stand before it on GlobalObject.
        GameObject global = new GameObject("GlobalObject");
        // With no cloud setting the game plays offline.
        global.AddComponent<GameEnviroment>().OffLineMode = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("CASTLE_CLOUD_URL"));
        global.AddComponent<CastleEnviroment>();
        CloudInitializing cloud = global.AddComponent<CloudInitializing>();
        cloud.AppID = "castle";
        cloud.AppKey = "castle";
        global.AddComponent<CastleAppLauncher>();
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "Map") BuildMapScene();
    }

    // The Map scene: the map root with the render target parent and MapGlobal, which wakes first (its
    // Start sets up the map's sorting before the map units' Start), the terrain (the tiled map, its
    // sorted panel, the terrain layer's two rows of four tiles, a locked building for each of the
    // five shipped building groups with its unlocking overlay's prefab, the castle's walls closing
    // their cells) and the map camera.
    static void BuildMapScene()
    {
        GameObject mapRoot = new GameObject("MapRoot");
        mapRoot.tag = "MapRoot";
        Child(mapRoot, "RenderTargetParent");
        mapRoot.AddComponent<MapGlobal>();
        GameObject terrain = Child(mapRoot, "MapTerrain");
        terrain.AddComponent<MapDrag>();
        TiledMap.Map map = Child(terrain, "Map").AddComponent<TiledMap.Map>();
        map.width = 60;
        map.height = 72;
        map.tilewidth = 64;
        map.tileheight = 32;
        map.centerX = 10;
        map.centerY = 34;
        Child(terrain, "SortedPanel").AddComponent<TiledMap.SortedPanel>();
        TerrainLayer layer = Child(terrain, "TerrainLayer").AddComponent<TerrainLayer>();
        layer.w = 4;
        layer.h = 2;
        layer.tileSpace = 1024;
        layer.images = new RawImage[8];
        layer.miniImage = new RawImage[8];
        for (int i = 0; i < 8; i++)
        {
            Vector3 corner = new Vector3((i % 4 - 2) * 1024, (1 - i / 4) * 1024, 0);
            layer.images[i] = Child(layer.gameObject, "Terrain" + i).AddComponent<RawImage>();
            layer.images[i].gameObject.SetActive(false);
            layer.miniImage[i] = Child(layer.gameObject, "Mini" + i).AddComponent<RawImage>();
            layer.images[i].transform.localPosition = layer.miniImage[i].transform.localPosition = corner;
        }
        for (int group = 0; group < 5; group++)
        {
            BuildingLocked building = Child(terrain, "BuildingLocked" + group).AddComponent<BuildingLocked>();
            building.buildingGroup = group;
            building.transform.localPosition = new Vector3((group - 2) * 250, 0, 0);
            building.buildingParts.Add(Child(building.gameObject, "Part").AddComponent<BuildingPart>());
            building.gameObject.AddComponent<PrefabRef>().prefabPath = "Map/BuildAnim";
            if (group == 0) building.gameObject.AddComponent<RoutingChange>().disableRouting = CastleWalls;
        }
        // The map camera looks at the terrain from in front, its view 640 design units high (the design height).
        GameObject camera = new GameObject("MapCamera");
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 0, -100);
        Camera mapCamera = camera.AddComponent<Camera>();
        mapCamera.orthographic = true;
        mapCamera.orthographicSize = 320;
        camera.AddComponent<MapBlur>();
        camera.AddComponent<UnityStandardAssets.ImageEffects.Blur>();
    }

    // The ring of cells around the castle's courtyard (cells from the map's centre).
    static readonly Vector2[] CastleWalls =
    {
        new Vector2(4, 34), new Vector2(5, 34), new Vector2(6, 34), new Vector2(4, 35),
        new Vector2(6, 35), new Vector2(4, 36), new Vector2(5, 36), new Vector2(6, 36),
    };

    static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }
}
