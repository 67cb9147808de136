using UnityEngine;

/// <summary>
/// The templates in the game area that the grid's pictures are copied from, shared by every cell's
/// GridSprites. GridSprites finds gridInstance, gridImg and rope itself on first use; the others are
/// found here.
/// </summary>
public class GridSpritesInstance
{
    public GameObject gridInstance;
    public GameObject gridImg;
    public GameObject rope;
    public GridFlash gridFlashInstance;
    public Transform multiColorInstance;
    public GameObject powerDownInstance;

    private readonly Transform m_gridPool;
    private GameObject m_creamInstance;
    private GameObject m_flowerInstance;

    public GridSpritesInstance(Transform gameArea)
    {
        m_gridPool = gameArea.Find("GridPool");
        gridFlashInstance = m_gridPool.Find("GridFlash").GetComponent<GridFlash>();
        gridFlashInstance.gameObject.SetActive(false);
        powerDownInstance = m_gridPool.Find("PowerDownInstance").gameObject;
        powerDownInstance.SetActive(false);
        multiColorInstance = gameArea.Find("CapsPool/MultiColor");
        multiColorInstance.gameObject.SetActive(false);
    }

    /// <summary>
    /// The cream's template (with its Animator), looked up on first use.
    /// </summary>
    public GameObject GetCreamInstance()
    {
        if (m_creamInstance == null)
        {
            m_creamInstance = m_gridPool.Find("CreamInstance").gameObject;
            m_creamInstance.SetActive(false);
        }
        return m_creamInstance;
    }

    public GameObject GetFlowerInstance()
    {
        if (m_flowerInstance == null)
        {
            m_flowerInstance = m_gridPool.Find("FlowerInstance").gameObject;
            m_flowerInstance.SetActive(false);
        }
        return m_flowerInstance;
    }
}
