/*
 * Wraps a cloned sprite object inside a new holder object so the pair can be placed, sized and
 * layered as one unit. The constructor builds the holder, clones the template under it and caches
 * the clone's UISprite. The other members forward to that cached sprite, and fall back to defaults
 * or to the clone's children when it is absent.
 */
using UnityEngine;

public class GridSpriteLayer
{
    private UISprite m_img;
    private GameObject m_instance;
    private GameObject m_obj;

    public GridSpriteLayer(GameObject instance, string name)
    {
        // The holder takes the template's parent, so the layer sits beside the template rather
        // than under it.
        this.m_obj = new GameObject();
        this.m_obj.transform.parent = instance.transform.parent;
        this.m_obj.transform.localPosition = Vector3.zero;
        this.m_obj.transform.localScale = Vector3.one;
        this.m_obj.name = name;

        this.m_instance = GameObject.Instantiate(instance) as GameObject;
        this.m_instance.transform.parent = this.m_obj.transform;
        this.m_instance.transform.localPosition = Vector3.zero;
        this.m_instance.transform.localScale = Vector3.one;
        this.m_instance.name = "Instance";
        // Stays null when the template has no UISprite, which is why every member below checks it.
        m_img = m_instance.GetComponent<UISprite>();
    }

    public static void Destroy(GridSpriteLayer layer)
    {
        if (layer == null)
            return;
        // When a sprite exists only the component is removed here; the clone object goes with the
        // holder destroyed below, as its child.
        if (layer.m_img != null)
            GameObject.Destroy(layer.m_img);
        else if (layer.m_instance != null)
            GameObject.Destroy(layer.m_instance);

        if (layer.m_obj != null)
            GameObject.Destroy(layer.m_obj);
    }

    public void SetScale(Vector3 scale)
    {
        if(m_img != null)
            m_img.transform.localScale = scale;
    }

    public void MakePixelPerfect()
    {
        if (m_img != null)
            m_img.MakePixelPerfect();
    }

    public void MarkAsChanged()
    {
        if (m_img != null)
            m_img.MarkAsChanged();
    }

    public int depth
    {
        get { return m_img == null ? 0 : m_img.depth; }
        set
        {
            if (m_img != null)
                m_img.depth = value;
            else
            {
                // Without a root sprite, each child sprite gets value plus its child index, e.g.
                // value 10 over three sprite children gives 10, 11 and 12.
                for (int j = 0; j < m_instance.transform.childCount; j++)
                {
                    UISprite sprite = m_instance.transform.GetChild(j).GetComponent<UISprite>();
                    if (sprite != null)
                        sprite.depth = value + j;
                }
            }
        }
    }

    public bool enabled
    {
        get { return m_img == null ? false : m_img.enabled; }
        set
        {
            if (m_img != null)
                m_img.enabled = value;
        }
    }

    public GameObject gameObject
    {
        get
        {
            if (m_img != null)
                return m_img.gameObject;
            else
                return m_instance;
        }
    }

    public Transform transform
    {
        get
        {
            // This is the holder's transform, while SetScale scales the sprite's own transform
            // inside it.
            return this.m_obj == null ? null : this.m_obj.transform;
        }
    }

    public int width
    {
        get { return this.m_img == null ? 0 : this.m_img.width; }
        set
        {
            if (this.m_img != null)
                this.m_img.width = value;
        }
    }

    public int height
    {
        get { return this.m_img == null ? 0 : this.m_img.height; }
        set
        {
            if (this.m_img != null)
                this.m_img.height = value;
        }
    }

    public string spriteName
    {
        get { return this.m_img == null ? string.Empty : this.m_img.spriteName; }
        set { if (this.m_img != null) this.m_img.spriteName = value; }
    }
}
