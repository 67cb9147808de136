/*
 * A building add-on whose activation and destruction also apply to each object in mapUnitAttachs.
 * PlayChangeBuildingAnim sets the animator state to 2 when an animator exists.
 */
using UnityEngine;

public class BuildingAttach : PressableObject {

    public GameObject[] mapUnitAttachs;

    public void PlayChangeBuildingAnim()
    {
        if (m_animator != null)
        {
            m_animator.SetInteger("state", 2);
        }
    }

    public void SetActive(bool b)
    {
        gameObject.SetActive(b);
        // With no attachments assigned, only this object itself is toggled.
        if (mapUnitAttachs == null)
        {
            return;
        }
        for (int i = 0; i < mapUnitAttachs.Length; ++i)
        {
            mapUnitAttachs[i].SetActive(b);
        }
    }

    public void Destroy()
    {
        Destroy(gameObject);
        if (mapUnitAttachs == null)
        {
            return;
        }
        for (int i = 0; i < mapUnitAttachs.Length; ++i)
        {
            Destroy(mapUnitAttachs[i]);
        }
    }
}
