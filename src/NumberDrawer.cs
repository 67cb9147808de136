using UnityEngine;

/// <summary>
/// Draws a number with one child sprite a digit (a block's HP): the digits' sprites are named
/// prefix plus the digit, laid side by side and centred.
/// </summary>
public class NumberDrawer : MonoBehaviour
{
    public string prefix = "Number";
    public float interval = 14f;
    public int maxDigits = 3;

    /// <summary>
    /// The digit sprites, the child objects' (made when the object has none).
    /// </summary>
    public UISprite[] m_numbers
    {
        get
        {
            UISprite[] numbers = GetComponentsInChildren<UISprite>(true);
            if (numbers.Length == 0)
            {
                for (int i = 0; i < maxDigits; i++)
                {
                    GameObject digit = Util.CreateObject(transform, "Number" + i);
                    digit.AddComponent<UISprite>();
                }
                numbers = GetComponentsInChildren<UISprite>(true);
            }
            return numbers;
        }
    }

    /// <summary>
    /// Shows the number at once (no counting up); negative numbers show as 0.
    /// </summary>
    public void SetNumberRapid(int number)
    {
        string digits = Mathf.Max(0, number).ToString();
        UISprite[] numbers = m_numbers;
        int count = Mathf.Min(digits.Length, numbers.Length);
        for (int i = 0; i < numbers.Length; i++)
        {
            bool used = i < count;
            numbers[i].gameObject.SetActive(used);
            if (used)
            {
                numbers[i].spriteName = prefix + digits[digits.Length - count + i];
                numbers[i].transform.localPosition = new Vector3((i - (count - 1) * 0.5f) * interval, 0, 0);
            }
        }
    }
}
