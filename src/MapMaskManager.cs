/*
 * Shows the mask image for the current chapter and hides all others. Image i is active only when
 * the chapter equals i + 1, so chapter 1 shows the first image and a chapter beyond the array
 * shows none.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
public class MapMaskManager : SingletonClass<MapMaskManager>
{
    UnityEngine.UI.RawImage[] m_images;
    public MapMaskManager()
    {
        
    }

    public void SetMask(UnityEngine.UI.RawImage[] images)
    {
        this.m_images = images;
        Update();
    }

    /// <summary>
    /// 章节完成时通知
    /// </summary>
    public void Update()
    {
        int currentChapter = SingletonClass<CastleMissionManager>.Singleton.CurrentChapter;
        // Does nothing until SetMask has supplied images.
        for(int i = 0; this.m_images != null && i < this.m_images.Length; i++)
        {
            this.m_images[i].gameObject.SetActive((i + 1) == currentChapter);
        }
    }
}
