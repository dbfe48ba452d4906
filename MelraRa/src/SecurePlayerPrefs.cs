/*
 * Stores prefs in PlayerPrefs under the uppercase hex MD5 of the key, with each value
 * DES-encrypted using a password built from pass. Typed setters turn values into invariant-culture
 * strings and route them through SetString. Typed getters decrypt and parse, and when nothing is
 * found under the hash they fall back to plain PlayerPrefs data stored under the raw key.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Utils;

public static class SecurePlayerPrefs {
    public static char[] pass;
    static SecurePlayerPrefs() {
        pass = new char[20];
        // Filled once with 20 computed characters, which serve as the encryption password for
        // every value.
        for (int i = 0; i < 20; i++) {
            pass[i] = (char)((i + 3) * 5);
        }
    }
    static bool IsBuildTest => DevConfig.IsBuildTest;
    
    #region GetSet
    
    public static void Delete(string key)
    {
        var hash = GenerateMD5(key);
        if (PlayerPrefs.HasKey(hash))
        {
            PlayerPrefs.DeleteKey(hash);
        }
    }

    public static void SetString(string key, string value, bool log = true) 
    {
        IEncryption encryption = new DESEncryption();

        string hash = GenerateMD5(key);
        // Each call uses a fresh random IV, so saving the same value twice stores different text.
        string data = encryption.Encrypt(value, new string(pass));
        PlayerPrefs.SetString(hash, data);
    }
    
    static void Log(string key, string value)
    {
        if (IsBuildTest)
        {
            DebugEx.Log($"Save key: {key}, value: {value}");
        }
    }

    public static string GetString(string key) 
    {
        var hash = GenerateMD5(key);
        if (PlayerPrefs.HasKey(hash))
        {
            IEncryption encryption = new DESEncryption();
            string data = PlayerPrefs.GetString(hash);
            // A failed decryption leaves result empty, which the typed getters treat as missing.
            encryption.TryDecrypt(data, new string(pass), out var result);
            
            return result;
        }
        // Falls back to an unencrypted value stored under the raw key, and returns empty if there
        // is none.
        return PlayerPrefs.GetString(key);
    }

    public static void SetInt(string key, int value)
    {
        // Invariant culture keeps the format fixed across locales, for example 1.5f is stored as
        // "1.5".
        SetString(key, Convert.ToString(value, CultureInfo.InvariantCulture));
    }
    
    public static int GetInt(string key, int defaultValue = 0)
    {
        var str = GetString(key);
        if (str.Length == 0)
        {
            return PlayerPrefs.GetInt(key, defaultValue);
        }
        return Utils.ConvertEx.ToInt32(str, defaultValue);
    }
    
    public static void SetFloat(string key, float value)
    {
        SetString(key, Convert.ToString(value, CultureInfo.InvariantCulture));
    }

    public static float GetFloat(string key, float defaultValue = 0)
    {
        var str = GetString(key);
        if (str.Length == 0)
        {
            return PlayerPrefs.GetFloat(key, defaultValue);
        }
        return ConvertEx.ToSingle(str, defaultValue);
    }
    
    public static ulong GetULong(string key, ulong defaultValue = 0)
    {
        var str = GetString(key);
        if (str.Length == 0)
        {
            str = PlayerPrefs.GetString(key, defaultValue.ToString());
        }
        if(ulong.TryParse(str, out ulong result))
        {
            return result;
        }
        return defaultValue;
    }
    
    public static void SetBool(string key, bool value)
    {
        SetString(key, value ? "true" : "false");
    }
    
    public static bool GetBool(string key, bool defaultValue = false)
    {
        var str = GetString(key);
        if(str.Length == 0)
        {
            return defaultValue;
        }
        // Only the exact, case-sensitive "true" reads as true; any other stored text is false.
        return str.Equals("true");
    }

    public static string GetString(string key, string defaultValue)
    {
        // Unlike GetString(key), only the hashed key is checked here, so values under the raw key
        // return defaultValue.
        if (HasKey(key))
        {
            return GetString(key);
        }
        return defaultValue;
    }

    public static bool HasKey(string key)
    {
        return PlayerPrefs.HasKey(GenerateMD5(key));
    }
    
    public static string GenerateMD5(string text)
    {
        var crypt = new MD5CryptoServiceProvider();
        var bytes = Encoding.UTF8.GetBytes(text);
        var hash = crypt.ComputeHash(bytes);
        var hashText = new StringBuilder();

        // The 16 hash bytes become 32 uppercase hex characters.
        for (int i = 0; i < hash.Length; i++)
            hashText.Append(hash[i].ToString("X2"));

        crypt.Dispose();
        return hashText.ToString();
    }
    #endregion
    
    public static void Save()
    {
        PlayerPrefs.Save();
    }
    
    public static char[] GetPass() 
    {
        return pass;
    }
}
