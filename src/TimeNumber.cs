/*
 * Shows a seconds count as sprite digits and colons laid out left to right, using up to ten child
 * UISprites as a pool. SetSecond only stores the value. Update redraws only when that value
 * differs from the last one drawn, and only once Start has collected the children.
 */
using UnityEngine;

public class TimeNumber : MonoBehaviour {

    public enum Mode { Hour_Min_Sec,Min_Sec }
    public Mode mode;
    /// <summary>
    /// Pool filled from the first ten children in Start; slots without a child stay null.
    /// </summary>
    UISprite[] m_numbers = new UISprite[10];

    public string SurName;
    public int NumberXInterval = 20;
    public int ColonInterval = 20;

    public void Start()
    {
        for (int i = 0; i < this.transform.childCount && i < 10; i++)
        {
            Transform child = this.transform.GetChild(i);
            m_numbers[i] = child.GetComponent<UISprite>();
            m_numbers[i].gameObject.SetActive(false);
        }
    }

    int m_sec=0;
    int m_lastSec = -1;
    public void Update()
    {
        if (m_sec != m_lastSec && m_numbers[0] != null)
        {
            UpdateNum(m_sec);
            m_lastSec = m_sec;
        }
    }

    public void SetSecond(int sec)
    {
        m_sec = sec;
    }


    /// <summary>
    /// Hides every sprite, then splits the seconds. Example: 3725 gives min 62 and sec 5, then
    /// hours 1 and min 2, drawn as 01:02:05 in Hour_Min_Sec mode or as 02:05 in Min_Sec mode, which
    /// drops hours. Hours always take at least two digits.
    /// </summary>
    public void UpdateNum(int sec)
    {
        for (int i = 0; i < m_numbers.Length; i++)
        {
            if (m_numbers[i] != null)
            {
                m_numbers[i].gameObject.SetActive(false);
            }
        }
        int min = sec / 60;
        sec %= 60;
        int offset = min / 60;
        min %= 60;
        float posX = 0;
        int index = 0;
        if (mode == Mode.Hour_Min_Sec)
        {
            if (offset > 1000)
            {
                UpdateNum(offset / 1000, ref index, ref posX);
                offset %= 1000;
            }
            if (offset > 100)
            {
                UpdateNum(offset / 100, ref index, ref posX);
                offset %= 100;
            }
            UpdateNum(offset / 10, ref index, ref posX);
            UpdateNum(offset % 10, ref index, ref posX);
            UpdateColon(ref index, ref posX);
        }
        
        UpdateNum(min / 10, ref index, ref posX);
        UpdateNum(min % 10, ref index, ref posX);
        UpdateColon(ref index, ref posX);
        UpdateNum(sec / 10, ref index, ref posX);
        UpdateNum(sec % 10, ref index, ref posX);

    }

    /// <summary>
    /// Shows the next pooled sprite as SurName followed by the digit at posX, then steps posX by
    /// NumberXInterval.
    /// </summary>
    public void UpdateNum(int number, ref int index, ref float posX)
    {
        m_numbers[index].gameObject.SetActive(true);
        m_numbers[index].spriteName = SurName + number;
        m_numbers[index].LocalPositionX(posX);
        index++;
        posX += NumberXInterval;
    }

    /// <summary>
    /// Places the colon ColonInterval after the previous digit and the next digit ColonInterval
    /// after the colon; with both intervals at 20, the colon steps like a digit.
    /// </summary>
    public void UpdateColon(ref int index, ref float posX)
    {
        m_numbers[index].gameObject.SetActive(true);
        m_numbers[index].spriteName = SurName + "Colon";
        posX -= (NumberXInterval - ColonInterval);
        m_numbers[index].LocalPositionX(posX);
        index++;
        posX += ColonInterval;
    }
}
