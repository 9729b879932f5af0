/*
 * Wraps calls into an Android Java plugin for local notifications, a web view and the system share
 * sheet, and exposes them through a singleton component. Awake keeps the first instance and
 * destroys later ones, and the object is kept across scene loads. The TimeSpan overloads of
 * SendNotification and SendRepeatingNotification convert the delay and forward to the millisecond
 * versions. Those versions pass the id, texts, 0/1 flags and a packed colour to static plugin
 * methods. The returned id is the handle that CancelNotification takes. Everything goes through
 * AndroidJavaClass, so it needs an Android player.
 */
using System;
using UnityEngine;

public class NativeOSFeatures : MonoBehaviour
{
    /// <summary>
    /// Values are in minutes: Hour 60, Day 1440, Week 10080, Month 40320 (28 days), Year 483840
    /// (twelve 28-day months). They are sent to the plugin as plain ints.
    /// </summary>
    public enum CalendarUnit
    {
        Minute = 1,
        Hour = Minute * 60,
        Day = Hour * 24,
        Week = Day * 7,
        Month = Day * 28,
        Year = Month * 12,
    }

    #region Singleton

    private static NativeOSFeatures _instance = null;

    public static NativeOSFeatures Instance
    {
        get
        {
            return _instance;
        }
    }

    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }
        else if (_instance != this)
        {
            Destroy(gameObject);
        }

        DontDestroyOnLoad(gameObject);
    }

    #endregion Singleton

    public bool verbose = false;

	// Use this for initialization
	void Start ()
    {
		
	}

    public AndroidJavaObject GetCurrentActivity()
    {
        // Unity's player class exposes the running Android activity as a static field.
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        return unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
    }

    public AndroidJavaClass GetAndroidJavaClass(string className)
    {
        // The class name is resolved inside the plugin's Java package.
        return new AndroidJavaClass("com.taldelix.nativeandroidfeatures." + className);
    }

    public void ShowNotification(string activityToOpen, string message)
    {
        GetAndroidJavaClass("NativeAndroidFeatures").CallStatic("ShowNotification", activityToOpen, message);
    }

    //bgColor: with values 0 - 255
    public int SendNotification(TimeSpan delay, string title, string message, Color32 bgColor, bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "")
    {
        System.Random rnd = new System.Random();
        // A random non-negative id is returned so the caller can cancel the notification later.
        int id = rnd.Next();
        // The cast binds before the multiplication, so fractional seconds are cut off: 1.5 s
        // becomes 1000 ms.
        return SendNotification(id, (long)delay.TotalSeconds * 1000, title, message, bgColor, sound, vibrate, lights, bigIcon);
    }

    public int SendNotification(int id, TimeSpan delay, string title, string message, Color32 bgColor, bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "")
    {
        return SendNotification(id, (long)delay.TotalSeconds * 1000, title, message, bgColor, sound, vibrate, lights, bigIcon);
    }

    public int SendNotification(int id, long delayMs, string title, string message, Color32 bgColor, bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "")
    {
        AndroidJavaClass pluginClass = GetAndroidJavaClass("NativeAndroidFeatures");
        if (pluginClass != null)
        {
            // The message is sent twice, in two argument slots. The colour is packed as 0xRRGGBB
            // and alpha is dropped: (255, 68, 68) gives 255*65536 + 68*256 + 68 = 16729156. The
            // package identifier lets the plugin target this app.
            pluginClass.CallStatic("SetNotification", id, delayMs, title, message, message, sound ? 1 : 0, vibrate ? 1 : 0, lights ? 1 : 0, bigIcon, "notify_icon_small", bgColor.r * 65536 + bgColor.g * 256 + bgColor.b, Application.identifier);
        }

        return id;
    }

    public int SendRepeatingNotification(TimeSpan delay, CalendarUnit repeatInterval, string title, string message, Color32 bgColor, bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "")
    {
        System.Random rnd = new System.Random();
        int id = rnd.Next();
        return SendRepeatingNotification(id, (long)delay.TotalSeconds * 1000, repeatInterval, title, message, bgColor, sound, vibrate, lights, bigIcon);
    }

    public int SendRepeatingNotification(int id, TimeSpan delay, CalendarUnit repeatInterval, string title, string message, Color32 bgColor, bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "")
    {
        return SendRepeatingNotification(id, (long)delay.TotalSeconds * 1000, repeatInterval, title, message, bgColor, sound, vibrate, lights, bigIcon);
    }

    public int SendRepeatingNotification(int id, long delayMs, CalendarUnit repeatInterval, string title, string message, Color32 bgColor, bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "")
    {
        AndroidJavaClass pluginClass = GetAndroidJavaClass("NativeAndroidFeatures");
        if (pluginClass != null)
        {
            // The repeat interval is sent as its minute count, for example Day as 1440.
            pluginClass.CallStatic("SetRepeatingNotification", id, delayMs, title, message, message, (int)repeatInterval, sound ? 1 : 0, vibrate ? 1 : 0, lights ? 1 : 0, bigIcon, "notify_icon_small", bgColor.r * 65536 + bgColor.g * 256 + bgColor.b, Application.identifier);
        }

        return id;
    }

    public void CancelNotification(int id)
    {
        AndroidJavaClass pluginClass = GetAndroidJavaClass("NativeAndroidFeatures");
        if (pluginClass != null)
        {
            pluginClass.CallStatic("CancelPendingNotification", id);
        }
    }

    public void ClearNotifications()
    {
        AndroidJavaClass pluginClass = GetAndroidJavaClass("NativeAndroidFeatures");
        if (pluginClass != null)
        {
            pluginClass.CallStatic("ClearShowingNotifications");
        }
    }

    public void StartWebView()
    {
        GetAndroidJavaClass("NativeAndroidFeatures").CallStatic("StartWebView", "boardgame.example");
    }

    public void ShareIntent(string subject, string shareText, string url = "", string imagePath = "")
    {        
        AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
        AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
                
        intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));        
        string type = "text/plain";

        if (imagePath != string.Empty)
        {
            AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
            AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + imagePath);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
            type = "image/png";
        } else
        {
            type = "text/plain";
        }

        intentObject.Call<AndroidJavaObject>("setType", type);

        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), subject);
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), shareText);
        
        // The chooser uses the subject as its title, so the user picks the target app.
        AndroidJavaObject shareIntent = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, subject);
        GetCurrentActivity().Call("startActivity", shareIntent);
    }


    // Update is called once per frame
    void Update ()
    {
		
	}
}
