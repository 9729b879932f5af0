using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// PlayerPrefs with bools (stored as 1 or 0) and string arrays (stored in one string, each
/// element as its length, a colon and its text, so any strings round-trip).
/// </summary>
public static class PlayerPrefsX {

    public static bool HasKey(string key) {
        return PlayerPrefs.HasKey(key);
    }

    public static bool GetBool(string key, bool defaultValue = false) {
        return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
    }

    public static void SetBool(string key, bool value) {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
    }

    public static int GetInt(string key) {
        return PlayerPrefs.GetInt(key);
    }

    public static void SetInt(string key, int value) {
        PlayerPrefs.SetInt(key, value);
    }

    public static string GetString(string key) {
        return PlayerPrefs.GetString(key);
    }

    public static void SetString(string key, string value) {
        PlayerPrefs.SetString(key, value);
    }

    /// <summary>
    /// A missing key gives an empty array.
    /// </summary>
    public static string[] GetStringArray(string key) {
        List<string> values = new List<string>();
        string data = PlayerPrefs.GetString(key);
        int i = 0;
        while (i < data.Length) {
            int colon = data.IndexOf(':', i);
            int length = int.Parse(data.Substring(i, colon - i));
            values.Add(data.Substring(colon + 1, length));
            i = colon + 1 + length;
        }
        return values.ToArray();
    }

    /// <summary>
    /// Null elements are stored as empty strings.
    /// </summary>
    public static void SetStringArray(string key, string[] values) {
        StringBuilder data = new StringBuilder();
        foreach (string value in values) {
            string text = value ?? string.Empty;
            data.Append(text.Length).Append(':').Append(text);
        }
        PlayerPrefs.SetString(key, data.ToString());
    }
}
