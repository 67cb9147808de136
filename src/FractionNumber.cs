/*
 * Draws a fraction as a row of up to seven child sprites: numerator digits, a bar, then
 * denominator digits, placed left to right NumberXInterval apart. SetNumber only stores the
 * values. Update redraws when they differ from the last drawn pair, once Start has filled the
 * slots from the first seven children, which start hidden.
 */
using UnityEngine;
using System.Collections.Generic;

public class FractionNumber : MonoBehaviour
{

    public string NumeratorSurName;
    public string DenominatorSurName;
    public string PartSurName;
    private int m_numerator;
    private int m_denominator;

    private UISprite[] m_numbers = new UISprite[7];

    public float NumberXInterval = 0.7f;
    /// <summary>
    /// Starting at -1 makes the first Update after Start draw the default pair 0/0.
    /// </summary>
    private int m_lastNumerator = -1;
    private int m_lastDenominator = -1;

    // Use this for initialization
    public void Start() 
    {
        for (int i = 0; i < transform.childCount; ++i)
        {
            if (i < 7)
            {
                Transform cur = transform.GetChild(i);
                m_numbers[i] = cur.GetComponent<UISprite>();
                m_numbers[i].gameObject.SetActive(false);
            }
            
        }
    }
    

    // Update is called once per frame
    public void Update()
    {
        if (m_numerator != m_lastNumerator || m_denominator != m_lastDenominator)
        {
            if (m_numbers[0] != null)
            {
                UpdateNum(m_numerator, m_denominator);
                m_lastNumerator = m_numerator;
                m_lastDenominator = m_denominator;
            }
        }
    }

    public void SetNumber(int numerator, int denominator)
    {
        m_numerator = numerator;
        m_denominator = denominator;
    }

    /// <summary>
    /// Hides all seven slots, then fills them from slot 0 and x = 0. For example, 12/345 shows 1,
    /// 2, bar, 3, 4, 5 at x 0, 0.7, 1.4, 2.1, 2.8 and 3.5 with the default interval.
    /// </summary>
    public void UpdateNum(int numerator, int denominator)
    {
        int index;
        for (index = 0; index < m_numbers.Length; ++index)
        {
            m_numbers[index].gameObject.SetActive(false);
        }

        float posX = 0;
        int drawIndex = 0;

        //计算分子
        UpdateNum(numerator, NumeratorSurName, ref drawIndex, ref posX);

        //分数线
        m_numbers[drawIndex].gameObject.SetActive(true);
        m_numbers[drawIndex].spriteName = PartSurName + "Part";
        m_numbers[drawIndex].LocalPositionX(posX);
        drawIndex++;
        posX += NumberXInterval;

        //计算分母
        UpdateNum(denominator, DenominatorSurName, ref drawIndex, ref posX);
    }

    public void UpdateNum(int number, string SurName, ref int index, ref float posX)
    {
        // Only the last three digits are kept, so 1234 draws as 234; two numbers plus the bar then
        // fit in the seven slots.
        number = number % 1000;
        List<int> temp = new List<int>();
        // The do-while gives one digit even for 0 and collects digits lowest first. The loop below
        // reads from the end, so the highest digit is drawn first.
        do
        {
            int num = number % 10;
            temp.Add(num);
            number /= 10;
        } while (number > 0);

        while (temp.Count > 0)
        {
            int n = temp[temp.Count - 1];
            m_numbers[index].gameObject.SetActive(true);
            // The sprite name is the prefix plus the digit, so prefix "A" with digit 7 gives "A7".
            m_numbers[index].spriteName = SurName + n;
            m_numbers[index].LocalPositionX(posX);
            index++;
            posX += NumberXInterval;
            temp.RemoveAt(temp.Count - 1);
        }
    }
}
