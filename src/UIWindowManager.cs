using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes, finds, updates and destroys the windows. A window is made from its prefab
/// ("UIPrefab/" + prefab name, the class name by default), parented under an anchor of the UI root
/// (NGUIRootUI) or of the game area (NGUIRootGameArea), and kept here, one for each prefab name.
/// </summary>
public class UIWindowManager
{
    /// <summary>
    /// The anchors under each root; the values index UIAnchorObject and GameAnchorObject.
    /// </summary>
    public enum Anchor
    {
        Left,
        Center,
        Right
    }

    private const string PrefabFolder = "UIPrefab/";

    public static UIWindowManager Singleton { get; private set; }

    /// <summary>
    /// The anchors of the UI root, by Anchor: LeftAnchor, CenterAnchor, RightAnchor.
    /// </summary>
    public GameObject[] UIAnchorObject;

    /// <summary>
    /// The anchors of the game area root, by Anchor.
    /// </summary>
    public GameObject[] GameAnchorObject;

    private Camera m_uiCamera;
    private Camera m_gameCamera;

    private List<UIWindow> m_windows = new List<UIWindow>();

    /// <summary>
    /// Finds the roots, their cameras and anchors that the first scene holds; one that is missing
    /// is made, so the windows always have a parent.
    /// </summary>
    public UIWindowManager()
    {
        Singleton = this;

        GameObject uiRoot = FindOrCreate(null, "NGUIRootUI");
        GameObject gameRoot = FindOrCreate(null, "NGUIRootGameArea");
        m_uiCamera = GetCameraOf(FindOrCreate(uiRoot, "CameraUI"));
        m_gameCamera = GetCameraOf(FindOrCreate(gameRoot, "Camera"));

        string[] anchors = Enum.GetNames(typeof(Anchor));
        UIAnchorObject = new GameObject[anchors.Length];
        GameAnchorObject = new GameObject[anchors.Length];
        for (int i = 0; i < anchors.Length; i++)
        {
            UIAnchorObject[i] = FindOrCreate(uiRoot, anchors[i] + "Anchor");
            GameAnchorObject[i] = FindOrCreate(gameRoot, anchors[i] + "Anchor");
        }
    }

    private static GameObject FindOrCreate(GameObject parent, string name)
    {
        if (parent == null)
        {
            GameObject root = GameObject.Find(name);
            return root != null ? root : new GameObject(name);
        }
        Transform child = parent.transform.Find(name);
        if (child != null)
        {
            return child.gameObject;
        }
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        return go;
    }

    private static Camera GetCameraOf(GameObject go)
    {
        Camera camera = go.GetComponent<Camera>();
        return camera != null ? camera : go.AddComponent<Camera>();
    }

    public Camera GetCamera(UIWindow.WindowCamera windowCamera)
    {
        return windowCamera == UIWindow.WindowCamera.GameCamera ? m_gameCamera : m_uiCamera;
    }

    /// <summary>
    /// Makes the window of prefab prefabName (the class name when null), under the anchor given or
    /// the window's default anchor. A window of that prefab that exists already is given back
    /// unless bReuse is false; bShow shows it.
    /// </summary>
    public T CreateWindow<T>(string prefabName = null, Anchor? anchor = null, bool bShow = false, bool bReuse = true) where T : UIWindow, new()
    {
        if (string.IsNullOrEmpty(prefabName))
        {
            prefabName = typeof(T).Name;
        }

        T window = bReuse ? Find<T>(prefabName) : null;
        if (window == null)
        {
            window = new T();
            window.prefabName = prefabName;
            window.windowCamera = window.GetDefaultCamera();
            Anchor at = anchor.HasValue ? anchor.Value : window.GetDefaultAnchor();
            GameObject[] anchors = window.windowCamera == UIWindow.WindowCamera.GameCamera ? GameAnchorObject : UIAnchorObject;

            UnityEngine.Object prefab = Resources.Load(PrefabFolder + prefabName);
            if (prefab == null)
            {
                throw new Exception("UIWindowManager: no prefab " + PrefabFolder + prefabName);
            }
            GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab);
            go.transform.parent = anchors[(int)at].transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            go.SetActive(false);
            window.mUIObject = go;

            m_windows.Add(window);
            window.OnCreate();
        }

        if (bShow)
        {
            window.ShowWindow();
        }
        return window;
    }

    /// <summary>
    /// The window of class T, made when there is none yet.
    /// </summary>
    public T GetUIWindow<T>() where T : UIWindow, new()
    {
        T window = Find<T>(typeof(T).Name);
        return window != null ? window : CreateWindow<T>();
    }

    /// <summary>
    /// The window of class T, or null when it has not been made.
    /// </summary>
    public T GetUIWindowIfExist<T>() where T : UIWindow
    {
        return Find<T>(typeof(T).Name);
    }

    public bool IsVisible<T>() where T : UIWindow
    {
        T window = Find<T>(typeof(T).Name);
        return window != null && window.Visible;
    }

    private T Find<T>(string prefabName) where T : UIWindow
    {
        for (int i = 0; i < m_windows.Count; i++)
        {
            T window = m_windows[i] as T;
            if (window != null && m_windows[i].prefabName == prefabName)
            {
                return window;
            }
        }
        return null;
    }

    /// <summary>
    /// The window whose prefab instance is this object, or null.
    /// </summary>
    public UIWindow FindWindow(GameObject go)
    {
        for (int i = 0; i < m_windows.Count; i++)
        {
            if (m_windows[i].mUIObject == go)
            {
                return m_windows[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Forgets the window and destroys its object; the next GetUIWindow makes a new one.
    /// </summary>
    public void DestroyWindow(UIWindow window)
    {
        if (window == null || !m_windows.Remove(window))
        {
            return;
        }
        window.OnCloseWindow();
        window.uiWindowState = UIWindowStateEnum.Hide;
        if (window.mUIObject != null)
        {
            UnityEngine.Object.Destroy(window.mUIObject);
        }
    }

    /// <summary>
    /// Destroys the windows named (by prefab name) that are hidden, so that they are made again,
    /// e.g. with the text of a new language.
    /// </summary>
    public void DestroyInvisibleWindow(HashSet<string> windowNames)
    {
        List<UIWindow> windows = new List<UIWindow>(m_windows);
        for (int i = 0; i < windows.Count; i++)
        {
            if (windows[i].uiWindowState == UIWindowStateEnum.Hide && windowNames.Contains(windows[i].prefabName))
            {
                DestroyWindow(windows[i]);
            }
        }
    }

    /// <summary>
    /// Once a frame, for every window that is not hidden: ends an effect whose tweens have
    /// stopped, then OnUpdate.
    /// </summary>
    public void Update()
    {
        List<UIWindow> windows = new List<UIWindow>(m_windows);
        for (int i = 0; i < windows.Count; i++)
        {
            if (windows[i].uiWindowState != UIWindowStateEnum.Hide && m_windows.Contains(windows[i]))
            {
                windows[i].CheckEffect();
            }
            if (windows[i].uiWindowState != UIWindowStateEnum.Hide && m_windows.Contains(windows[i]))
            {
                windows[i].OnUpdate();
            }
        }
    }

    /// <summary>
    /// Called on each repaint. The windows are NGUI widgets, drawn by their own cameras, so there
    /// is nothing to draw with the immediate-mode GUI.
    /// </summary>
    public void OnGUI()
    {
    }
}
