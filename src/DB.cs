using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// The game's saved values, kept in PlayerPrefs under their own keys.
/// The fields named by InitEncryptionField (coins, stage counts...) are the core resources: they are
/// saved encrypted (AES, with a key made from the device id) so that the save file does not show
/// them in clear, and the changes made to them since the last upload are counted until
/// ClearCoreResourceChange. Int arrays are saved as "1|2|3", string arrays joined by a separator.
/// </summary>
public static class DB
{
    private const char ArraySeparator = '|';
    private const char StringArraySeparator = ',';

    private static readonly HashSet<string> s_encryptionFields = new HashSet<string>();
    private static readonly Dictionary<string, float> s_coreResourceChange = new Dictionary<string, float>();
    private static byte[] s_key;

    /// <summary>
    /// Names the fields that are saved encrypted from now on.
    /// </summary>
    public static void InitEncryptionField(params string[] fields)
    {
        for (int i = 0; i < fields.Length; i++)
        {
            s_encryptionFields.Add(fields[i]);
        }
    }

    public static bool HasKey(string key)
    {
        return PlayerPrefs.HasKey(key);
    }

    public static void DeleteKey(string key)
    {
        PlayerPrefs.DeleteKey(key);
    }

    /// <summary>
    /// Writes the values to the save file now (PlayerPrefs also does it when the application ends).
    /// </summary>
    public static void Save()
    {
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Forgets the changes to the core resources counted since the last upload (after an upload,
    /// or when the server's data replaced the local one).
    /// </summary>
    public static void ClearCoreResourceChange()
    {
        s_coreResourceChange.Clear();
    }

    #region int, float, long, string
    public static int GetInt(string key, int defaultValue = 0)
    {
        if (s_encryptionFields.Contains(key))
        {
            int value;
            string plain = GetEncrypted(key);
            if (plain != null && int.TryParse(plain, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return plain == null ? PlayerPrefs.GetInt(key, defaultValue) : defaultValue;
        }
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public static void SetInt(string key, int value)
    {
        if (s_encryptionFields.Contains(key))
        {
            CountCoreResourceChange(key, value - GetInt(key));
            SetEncrypted(key, value.ToString(CultureInfo.InvariantCulture));
            return;
        }
        PlayerPrefs.SetInt(key, value);
    }

    public static float GetFloat(string key, float defaultValue = 0)
    {
        if (s_encryptionFields.Contains(key))
        {
            float value;
            string plain = GetEncrypted(key);
            if (plain != null && float.TryParse(plain, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return plain == null ? PlayerPrefs.GetFloat(key, defaultValue) : defaultValue;
        }
        return PlayerPrefs.GetFloat(key, defaultValue);
    }

    public static void SetFloat(string key, float value)
    {
        if (s_encryptionFields.Contains(key))
        {
            CountCoreResourceChange(key, value - GetFloat(key));
            SetEncrypted(key, value.ToString("R", CultureInfo.InvariantCulture));
            return;
        }
        PlayerPrefs.SetFloat(key, value);
    }

    /// <summary>
    /// PlayerPrefs holds no long: the value is saved as its digits.
    /// </summary>
    public static void SetLong(string key, long value)
    {
        SetString(key, value.ToString(CultureInfo.InvariantCulture));
    }

    public static string GetString(string key, string defaultValue = "")
    {
        if (s_encryptionFields.Contains(key))
        {
            string plain = GetEncrypted(key);
            return plain ?? PlayerPrefs.GetString(key, defaultValue);
        }
        return PlayerPrefs.GetString(key, defaultValue);
    }

    public static void SetString(string key, string value)
    {
        if (s_encryptionFields.Contains(key))
        {
            SetEncrypted(key, value ?? string.Empty);
            return;
        }
        PlayerPrefs.SetString(key, value ?? string.Empty);
    }
    #endregion

    #region arrays
    public static int[] GetIntArray(string key)
    {
        return Util.ParseStringToIntArray(GetString(key), new string[] { ArraySeparator.ToString() });
    }

    /// <summary>
    /// Exactly count values: the saved ones first, then defaultValue; saved values past count are
    /// left out.
    /// </summary>
    public static int[] GetIntArray(string key, int defaultValue, int count)
    {
        int[] saved = GetIntArray(key);
        int[] values = new int[count];
        for (int i = 0; i < count; i++)
        {
            values[i] = i < saved.Length ? saved[i] : defaultValue;
        }
        return values;
    }

    public static void SetIntArray(string key, int[] values)
    {
        SetString(key, Util.ParseIntArrayToString(values, ArraySeparator));
    }

    public static string[] GetStringArray(string key)
    {
        return GetStringArray(key, StringArraySeparator);
    }

    /// <summary>
    /// An absent key gives an empty array.
    /// </summary>
    public static string[] GetStringArray(string key, char separator)
    {
        string value = GetString(key);
        if (string.IsNullOrEmpty(value))
        {
            return new string[0];
        }
        return value.Split(separator);
    }

    public static void SetStringArray(string key, string[] values)
    {
        SetStringArray(key, StringArraySeparator, values);
    }

    public static void SetStringArray(string key, char separator, string[] values)
    {
        SetString(key, string.Join(separator.ToString(), values));
    }
    #endregion

    #region encryption
    private static void CountCoreResourceChange(string key, float change)
    {
        float total;
        s_coreResourceChange.TryGetValue(key, out total);
        s_coreResourceChange[key] = total + change;
    }

    /// <summary>
    /// The AES key: SHA-256 of the device id, so a save copied to another device does not open.
    /// </summary>
    private static byte[] Key
    {
        get
        {
            if (s_key == null)
            {
                using (SHA256 sha = SHA256.Create())
                {
                    s_key = sha.ComputeHash(Encoding.UTF8.GetBytes("DB:" + SystemInfo.deviceUniqueIdentifier));
                }
            }
            return s_key;
        }
    }

    /// <summary>
    /// Saves base64(IV + AES-CBC(UTF-8 text)), with a new random IV each time.
    /// </summary>
    private static void SetEncrypted(string key, string plain)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = Key;
            aes.GenerateIV();
            byte[] data = Encoding.UTF8.GetBytes(plain);
            byte[] cipher;
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
            }
            byte[] saved = new byte[aes.IV.Length + cipher.Length];
            Buffer.BlockCopy(aes.IV, 0, saved, 0, aes.IV.Length);
            Buffer.BlockCopy(cipher, 0, saved, aes.IV.Length, cipher.Length);
            PlayerPrefs.SetString(key, Convert.ToBase64String(saved));
        }
    }

    /// <summary>
    /// The decrypted text, or null when the key holds no encrypted value (absent, or saved in clear
    /// before the field was encrypted). A value that does not decrypt gives an empty text.
    /// </summary>
    private static string GetEncrypted(string key)
    {
        string saved = PlayerPrefs.GetString(key, string.Empty);
        if (string.IsNullOrEmpty(saved))
        {
            return null;
        }
        try
        {
            byte[] data = Convert.FromBase64String(saved);
            using (Aes aes = Aes.Create())
            {
                int ivLength = aes.BlockSize / 8;
                if (data.Length <= ivLength)
                {
                    return string.Empty;
                }
                byte[] iv = new byte[ivLength];
                Buffer.BlockCopy(data, 0, iv, 0, ivLength);
                aes.Key = Key;
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, ivLength, data.Length - ivLength);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("DB: " + key + " does not decrypt: " + e.Message);
            return string.Empty;
        }
    }
    #endregion
}
