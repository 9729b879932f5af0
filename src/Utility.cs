using System.Collections;
using System.Collections.Generic;
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Small helpers shared by the screens: analytics, colours, textures, names and URLs.
/// </summary>
public static class Utility {

    /// <summary>
    /// Colours for the lines drawn over found words; half transparent so the letters show through.
    /// </summary>
    public static readonly Color[] DefaultColors = {
        new Color(1f, 0.6f, 0f, 0.5f),
        new Color(0.2f, 0.7f, 0.3f, 0.5f),
        new Color(0.2f, 0.5f, 1f, 0.5f),
        new Color(0.9f, 0.2f, 0.4f, 0.5f),
        new Color(0.6f, 0.3f, 0.9f, 0.5f),
        new Color(0f, 0.7f, 0.7f, 0.5f)
    };

    public static void SendAnalytics(string eventName) {
        FirebaseAnalytics.LogEvent(eventName);
    }

    public static void SendAnalytics(string eventName, string param) {
        FirebaseAnalytics.LogEvent(eventName, "value", param);
    }

    /// <summary>
    /// Colour from 0-255 components, opaque.
    /// </summary>
    public static Color ColorFromInt(int r, int g, int b) {
        return new Color(r / 255f, g / 255f, b / 255f);
    }

    public static void DestroyChildren(Transform parent) {
        foreach (Transform child in parent) {
            Object.Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Gives the downloaded texture to the callback, or null when the download failed.
    /// </summary>
    public static IEnumerator DownloadTexture(string url, UnityAction<Texture2D> callback) {
        using (WWW www = new WWW(url)) {
            yield return www;
            callback(string.IsNullOrEmpty(www.error) ? www.texture : null);
        }
    }

    /// <summary>
    /// The first name, cut to 10 characters with "..." when longer ("Alexandrina Smith" gives
    /// "Alexandrin...").
    /// </summary>
    public static string GetShortName(string name) {
        if (string.IsNullOrEmpty(name)) {
            return string.Empty;
        }
        string firstName = name.Trim().Split(' ')[0];
        return firstName.Length > 10 ? firstName.Substring(0, 10) + "..." : firstName;
    }

    public static void SendEmail(string to, string subject, string body) {
        Application.OpenURL("mailto:" + to + "?subject=" + EscapeURL(subject) + "&body=" + EscapeURL(body));
    }

    /// <summary>
    /// Percent-encodes everything but letters, digits and "-_.~"; spaces become %20.
    /// </summary>
    public static string EscapeURL(string text) {
        return System.Uri.EscapeDataString(text);
    }

    public static string GetDeviceId() {
        return SystemInfo.deviceUniqueIdentifier;
    }

    /// <summary>
    /// The decoded name/value pairs after the "?" of a URL ("...?id=a&invitedby=b" gives id and
    /// invitedby); a name without "=" gets an empty value.
    /// </summary>
    public static Dictionary<string, string> ParseQueryString(string url) {
        Dictionary<string, string> result = new Dictionary<string, string>();
        int start = url.IndexOf('?');
        if (start < 0) {
            return result;
        }
        string query = url.Substring(start + 1).Split('#')[0];
        foreach (string pair in query.Split('&')) {
            if (pair.Length == 0) {
                continue;
            }
            string[] parts = pair.Split(new[] { '=' }, 2);
            result[Unescape(parts[0])] = parts.Length > 1 ? Unescape(parts[1]) : string.Empty;
        }
        return result;
    }

    private static string Unescape(string text) {
        return System.Uri.UnescapeDataString(text.Replace('+', ' '));
    }
}
