/*
 * Shows a fraction with up to seven child MeshAtlas pieces: numerator digits, a bar piece, then
 * denominator digits, spaced NumberXInterval apart along x. SetNumber only records the pair.
 * Update redraws when the pair changed since the last draw and Start has already collected the
 * first seven children and hidden them.
 */
using UnityEngine;
using System.Collections.Generic;

public class FractionNumber3D : MonoBehaviour
{

    public string NumeratorSurName;
    public string DenominatorSurName;
    public string PartSurName;
    private int m_numerator;
    private int m_denominator;

    private MeshAtlas[] m_numbers = new MeshAtlas[7];

    public float NumberXInterval = 0.7f;
    /// <summary>
    /// The -1 start values force a first draw of the default 0/0 once the slots exist.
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
                m_numbers[i] = cur.GetComponent<MeshAtlas>();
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
    /// Every slot is hidden first, so leftovers from a longer earlier fraction disappear. Drawing
    /// then restarts at slot 0 and x = 0, so 7/10 uses slots 0 to 3 at x 0, 0.7, 1.4 and 2.1.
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
        // Keeps at most three digits (5678 becomes 678), so numerator, bar and denominator never
        // need more than seven slots.
        number = number % 1000;
        List<int> temp = new List<int>();
        // Digits come out lowest first, and a zero still yields one digit. The while loop then
        // pops from the end to place the highest digit leftmost.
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
            // The digit is appended to the given prefix to pick the piece, for example prefix "B"
            // and digit 4 give "B4".
            m_numbers[index].spriteName = SurName + n;
            m_numbers[index].LocalPositionX(posX);
            index++;
            posX += NumberXInterval;
            temp.RemoveAt(temp.Count - 1);
        }
    }
}
