/*
 * Keeps the FCM token, stacks push-notification actions mirrored to PlayerPrefsX under
 * "PushNotifAction", and replays them as popups each time a scene loads. On pause it schedules
 * three comeback local notifications, and on resume it cancels them. Update sends the token to the
 * backend once it arrives; until then it starts a single 3-second timeout that clears
 * BackendHelper.updateAvailable if no token has come.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class NotificationManager : Singleton<NotificationManager> {

    /// <summary>
    /// Empty means no token yet; Update and the timeout both compare against string.Empty.
    /// </summary>
    private string token = string.Empty;
    private Stack<string> pushNotif;
    private bool isTokenSent;
    private bool connectionTimeoutStarted;

    public string Token {
        get {
            return token;
        }

        set {
            token = value;
        }
    }

    private void Awake() {
        pushNotif = new Stack<string>();
        // Subscribing in Awake means the first scene load after creation already runs Pop.
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnApplicationPause(bool isPause) {
        // Ids 1 to 3 fire after 1, 2 and 3 days; resuming cancels the same ids, so they fire only
        // while the app stays paused.
        if (isPause) {
            NativeOSFeatures.Instance.SendNotification(1, System.TimeSpan.FromDays(1),
                              "Come Back!!!", "You haven't played for a day", new Color32(0xff, 0x44, 0x44, 0xff),
                              true, true, true, "app_icon");

            NativeOSFeatures.Instance.SendNotification(2, System.TimeSpan.FromDays(2),
                              "Come Back!!!", "You haven't played for 2 days", new Color32(0xff, 0x44, 0x44, 0xff),
                              true, true, true, "app_icon");

            NativeOSFeatures.Instance.SendNotification(3, System.TimeSpan.FromDays(3),
                              "Come Back!!!", "You haven't played for 3 days", new Color32(0xff, 0x44, 0x44, 0xff),
                              true, true, true, "app_icon");
        } else {
               NativeOSFeatures.Instance.CancelNotification(1);
               NativeOSFeatures.Instance.CancelNotification(2);
               NativeOSFeatures.Instance.CancelNotification(3);
        }
    }

    public void Push(IDictionary<string, string> pushMessage) {
        // The dictionary indexer throws when the "message" key is absent.
        NativeOSFeatures.Instance.ShowNotification("com.google.firebase.MessagingUnityPlayerActivity", pushMessage["message"]);

        JSONNode message = JSON.Parse(pushMessage["message"]);
        // The stored action is later split on '|': "money|100" credits 100 through AddMoney.
        string action = message["params"]["popup_action"].Value;
        pushNotif.Push(action);

        // Stack.ToArray lists the top element first.
        string[] notifArr = pushNotif.ToArray();
        PlayerPrefsX.SetStringArray("PushNotifAction", notifArr);
    }

    private void Pop() {
        if (PlayerPrefsX.HasKey("PushNotifAction")) {
            string[] notifArr = PlayerPrefsX.GetStringArray("PushNotifAction");
            // Stored actions are reloaded only when the in-memory count differs from the saved
            // length, as after a restart with an empty stack.
            if (pushNotif.Count != notifArr.Length) {
                foreach (string s in notifArr) {
                    pushNotif.Push(s);
                }
            }

            if (pushNotif.Count > 0) {
                // Peek keeps the action stacked until the player answers. Both buttons pop it,
                // save the rest and call Pop again, so the remaining actions appear one popup at a
                // time.
                string pushAction = pushNotif.Peek();
                string[] actionInfo = pushAction.Split('|');

                Popup.Confirm(GameObject.Find("Canvas"), "Awesome!!", "You have got free coins...", () => {
                    // Only "money" has an effect; any other action is dropped on confirm.
                    switch (actionInfo[0]) {
                        case "money":
                            ProfileManager.Instance.AddMoney(int.Parse(actionInfo[1]));
                            break;
                    }
                    pushNotif.Pop();
                    string[] newNotifArr = pushNotif.ToArray();
                    PlayerPrefsX.SetStringArray("PushNotifAction", newNotifArr);
                    Pop();
                }, () => {
                    pushNotif.Pop();
                    string[] newNotifArr = pushNotif.ToArray();
                    PlayerPrefsX.SetStringArray("PushNotifAction", newNotifArr);
                    Pop();
                });
            }
        }
    }

    // on scene changed event
    public void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode) {
        Pop();
    }

    private void Update() {
        if (!isTokenSent && token != string.Empty) {
            BackendHelper.StoreFcmToken(token);
            // This flag makes the token go to the backend once.
            isTokenSent = true;
            StopCoroutine(StartConnectionTimeout());
        } else if(!connectionTimeoutStarted) {
            StartCoroutine(StartConnectionTimeout());
            connectionTimeoutStarted = true;
        }
    }

    private IEnumerator StartConnectionTimeout() {
        // If no token has arrived three seconds after the start, updateAvailable is set to false.
        yield return new WaitForSeconds(3);
        if (token == string.Empty) {
            BackendHelper.updateAvailable = false;
        }
    }
   
}
