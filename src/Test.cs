/*
 * Test component with handler methods, likely for UI buttons, that try out NativeOSFeatures:
 * sharing text, opening the web view and posting notifications. Every call goes through
 * NativeOSFeatures.Instance, so that component must be active in the scene before any handler
 * runs.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class Test : MonoBehaviour
{
    WWW www;

    // Use this for initialization
    void Start ()
    {
		
	}

    public void Share()
    {
        NativeOSFeatures.Instance.ShareIntent("Share Subject", "Share Body, I love this app.\n http://www.puzzleapp.example", string.Empty, string.Empty);

        Debug.Log("Shared-----------");
    }

    public void StartWebView()
    {
        NativeOSFeatures.Instance.StartWebView();
    }

    public void EnableDeviceNotification()
    {
        // Fixed ids 1–3 with delays of 120000, 240000 and 480000 ms, which are 2, 4 and 8 minutes.
        NativeOSFeatures.Instance.SendNotification(1, 120000, "Title", "You haven't played for a day", new Color32(255, 68, 68, 255), true, true, true, "app_icon");
        NativeOSFeatures.Instance.SendNotification(2, 240000, "Title", "You haven't played for 2 days", new Color32(255, 68, 68, 255), true, true, true, "app_icon");
        NativeOSFeatures.Instance.SendNotification(3, 480000, "Title", "You haven't played for 3 days", new Color32(255, 68, 68, 255), true, true, true, "app_icon");
    }

    public void ShowNotification()
    {
        // A delay of 0 ms asks the plugin to post right away, using id 3.
        NativeOSFeatures.Instance.SendNotification(3, 0, "Title", "Just a notification", new Color32(255, 68, 68, 255), true, true, true, "app_icon");
    }


    // Update is called once per frame
    void Update ()
    {
		
	}
}
