/*
 * Loads a bad-word list from the "BadWords" config and checks or masks text against it. Stored
 * words and candidate substrings both pass through ToDBC, which folds full-width forms to ASCII
 * and lowercases, so "ＡＢ" and "ab" compare equal. Each substring is tested twice: as-is, and with
 * only its CJK ideographs kept, so filler such as "坏x词" still matches "坏词". The first constructed
 * instance becomes Instance, and isInitFinished turns true once the list callback has run, even
 * when the list is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class FilterWord
{
    public static FilterWord Instance;
    public static bool isInitFinished;

    ConfigOperator m_config;
    HashSet<string> m_wordSet = new HashSet<string>();
    /// <summary>
    /// Length of the longest stored word; ReplaceBadWord never tests windows longer than this.
    /// </summary>
    int m_maxLength = 0;

    public FilterWord()
    {
        m_config = new ConfigOperator("BadWords");
        if (Instance == null)
        {
            Instance = this;
        }

        m_config.ReadToList(badwords =>
        {
            if (badwords != null)
            {
                LoadDictionary(badwords);
            }

            isInitFinished = true;
        });
    }
    /// <summary>
    /// 判断是否是CHS
    /// </summary>
    /// <param name="character"></param>
    /// <returns></returns>
    bool isCHS(char character)
    {
        int asc = Convert.ToInt32(character);
        return asc >= 0x4e00 && asc <= 0x9fa5;
    }
    /// <summary>
    /// 判断是否是数字
    /// </summary>
    /// <param name="character"></param>
    /// <returns></returns>
    bool isNum(char character)
    {
        int asc = Convert.ToInt32(character);
        return asc >= 48 && asc <= 57;
    }
    /// <summary>
    /// 判断是否是字母
    /// </summary>
    /// <param name="character"></param>
    /// <returns></returns>
    bool isAlphabet(char character)
    {
        int asc = Convert.ToInt32(character);
        return (asc >= 97 && asc <= 122) || (asc >= 65 && asc <= 90);
    }
    /// <summary>
    /// 全半角、大小写转换
    /// </summary>
    /// <param name="input"></param>
    string ToDBC(string input)
    {
        char[] array = input.ToCharArray();
        for (int i = 0; i < array.Length; i++)
        {
            // Ideographic space (12288) becomes a plain space; characters 65281–65374 are shifted
            // down by 65248 to their ASCII forms, e.g. 'Ａ' (65313) to 'A' (65).
            if (array[i] == 12288)
            {
                array[i] = (char)32;
                continue;
            }
            if (array[i] > 65280 && array[i] < 65375)
                array[i] = (char)(array[i] - 65248);
        }
        string result = new string(array);
        result = result.ToLower();
        return result;
    }
    /// <summary>
    /// 从词典中导出数据到Hash
    /// </summary>
    void LoadDictionary(List<string> badwords)
    {
        for (int i = 0; i < badwords.Count; i++)
        {
            string str = badwords[i];
            // Skipping empty entries keeps the empty string out of the set, so a substring with no
            // CJK characters cannot match through the stripped check.
            if (string.IsNullOrEmpty(str)) continue;
            var dbc = ToDBC(str);
            if (!m_wordSet.Contains(dbc))
            {
                m_wordSet.Add(dbc);
            }

            if (str.Length > m_maxLength)
            {
                m_maxLength = str.Length;
            }
        }

    }
    /// <summary>
    /// 判断是否非法
    /// </summary>
    /// <param name="source"></param>
    /// <returns></returns>
    public bool IsIllegal(string source)
    {
        // Returns true only when no substring of any length matches a word, and false on the first
        // match; an empty source gives true. All O(n²) substrings are tested, with no cap at
        // m_maxLength.
        for (int i = 0; i < source.Length; i++)
        {
            for (int k = i + 1; k <= source.Length; k++)
            {
                if (!IsIllegal(source, i, k - i))
                    return false;
            }
        }
        return true;
    }
    /// <summary>
    /// 判断source中包含的任何非法词
    /// </summary>
    /// <returns>如果包含,返回false,否则返回true</returns>
    bool IsIllegal(string source, int index, int length)
    {
        string input = source.Substring(index, length);
        // Normalizes width and case the same way as the stored words.
        input = ToDBC(input);

        if (m_wordSet.Contains(input))
            return false;

        StringBuilder builder = new StringBuilder();
        for (int i = 0; i < input.Length; i++)
        {
            if (isCHS(input[i]))
            {
                builder.Append(input[i]);
            }
        }
        return !m_wordSet.Contains(builder.ToString());
    }
    /// <summary>
    /// 屏蔽词语替换函数
    /// </summary>
    /// <param name="source"></param>
    /// <param name="replaceChar"></param>
    /// <returns></returns>
    public string ReplaceBadWord(string source, char replaceChar)
    {
        // Example with words {"ab"}, source "xAb" and '*': k=1, j=3 gives "Ab", normalized to
        // "ab", so positions 1–2 are masked and the result is "x**". Overlapping matches are all
        // masked because the buffer is never reset.
        char[] buffer = new char[source.Length];
        for (int index = 0; index < source.Length; index++)
        {
            buffer[index] = source[index];
        }

        for (int k = 0; k < source.Length; k++)
        {
            for (int j = k + 1; j <= source.Length && (j - k) <= m_maxLength; j++)
            {
                if (!IsIllegal(source, k, j - k))
                {
                    for (int i = k; i < j; i++)
                        buffer[i] = replaceChar;
                }
            }
        }

        return new string(buffer);
    }
}
