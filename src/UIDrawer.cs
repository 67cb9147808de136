using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws named sprites and texts frame by frame (the stage editor's marks): each Draw call makes or
/// moves the object of that name, and Update, run after the frame's drawing, destroys the objects
/// that were not drawn in it. Positions are x right and y down from the parent's origin (the
/// game-area center anchor when no parent is given).
/// </summary>
public class UIDrawer
{
    public static UIDrawer Singleton { get; private set; }

    /// <summary>
    /// The depth given to what is drawn next.
    /// </summary>
    public int CurDepth;

    private class Item
    {
        public GameObject go;
        public bool drawn;
    }

    private Dictionary<string, Item> m_items = new Dictionary<string, Item>();

    public UIDrawer()
    {
        Singleton = this;
    }

    /// <summary>
    /// A width or height of 0 keeps the sprite's size.
    /// </summary>
    public UISprite DrawSprite(string name, int x, int y, string spriteName, int width, int height, Transform parent)
    {
        GameObject go = Place(name, x, y, parent);
        UISprite sprite = go.GetComponent<UISprite>();
        if (sprite == null)
        {
            sprite = go.AddComponent<UISprite>();
        }
        sprite.spriteName = spriteName;
        sprite.depth = CurDepth;
        if (width > 0)
        {
            sprite.width = width;
        }
        if (height > 0)
        {
            sprite.height = height;
        }
        return sprite;
    }

    public UILabel DrawText(string name, int x, int y, string text, Transform parent, int fontSize)
    {
        GameObject go = Place(name, x, y, parent);
        UILabel label = go.GetComponent<UILabel>();
        if (label == null)
        {
            label = go.AddComponent<UILabel>();
        }
        label.text = text;
        label.fontSize = fontSize;
        label.depth = CurDepth;
        return label;
    }

    private GameObject Place(string name, int x, int y, Transform parent)
    {
        if (parent == null)
        {
            parent = UIWindowManager.Singleton.GameAnchorObject[(int)UIWindowManager.Anchor.Center].transform;
        }
        Item item;
        if (!m_items.TryGetValue(name, out item) || item.go == null)
        {
            item = new Item();
            item.go = new GameObject(name);
            m_items[name] = item;
        }
        item.drawn = true;
        if (item.go.transform.parent != parent)
        {
            item.go.transform.parent = parent;
            item.go.transform.localScale = Vector3.one;
        }
        item.go.transform.localPosition = new Vector3(x, -y, 0);
        return item.go;
    }

    /// <summary>
    /// Destroys what was not drawn since the last Update.
    /// </summary>
    public void Update()
    {
        List<string> gone = new List<string>();
        foreach (KeyValuePair<string, Item> pair in m_items)
        {
            if (!pair.Value.drawn)
            {
                gone.Add(pair.Key);
            }
            pair.Value.drawn = false;
        }
        for (int i = 0; i < gone.Count; i++)
        {
            if (m_items[gone[i]].go != null)
            {
                Object.Destroy(m_items[gone[i]].go);
            }
            m_items.Remove(gone[i]);
        }
    }
}
