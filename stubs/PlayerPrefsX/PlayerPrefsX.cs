// Stands in for PlayerPrefsX (ArrayPrefs2): arrays and bools kept in UnityEngine.PlayerPrefs, the arrays as JSON text.
using Newtonsoft.Json;
using UnityEngine;

public static class PlayerPrefsX
{
    public static void SetBool(string name, bool value) => PlayerPrefs.SetInt(name, value ? 1 : 0);

    public static bool GetBool(string name) => PlayerPrefs.GetInt(name) == 1;

    public static void SetStringArray(string key, string[] stringArray) => PlayerPrefs.SetString(key, JsonConvert.SerializeObject(stringArray));

    public static string[] GetStringArray(string key) => Get<string>(key);

    public static void SetFloatArray(string key, float[] floatArray) => PlayerPrefs.SetString(key, JsonConvert.SerializeObject(floatArray));

    public static float[] GetFloatArray(string key) => Get<float>(key);

    /// <summary>
    /// ArrayPrefs2 itself stores arrays base64-encoded, not as JSON, so values it saved won't read
    /// back here.
    /// </summary>
    static T[] Get<T>(string key) =>
        PlayerPrefs.HasKey(key) ? JsonConvert.DeserializeObject<T[]>(PlayerPrefs.GetString(key)) ?? new T[0] : new T[0];
}
