/*
 * Tracks app-invite referrals through Firebase Dynamic Links and the Realtime Database, and turns
 * them into in-game money rewards. On first install an incoming link's "invitedby" value is saved
 * locally. AfterLogIn then creates the player's /users/{uid} record with Refer_by and a zero
 * Refer_count, and attaches child listeners. These listeners raise the inviter's Refer_count and,
 * on the inviter's device, turn that count into pending rewards. Database callbacks only bump
 * clickReferralCounter and sendReferralCounter. Update polls those counters on the Menu scene and
 * shows reward popups, guarded by popupShow. The link builders embed this device's id in a
 * shareable URL so the same cycle can start on a friend's device.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Firebase;
using Firebase.Analytics;
using Firebase.Database;
using Firebase.DynamicLinks;
using Firebase.Unity.Editor;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Facebook.Unity;
using UnityEngine.Events;

public class ReferralHandlerManager : Singleton<ReferralHandlerManager>
{
    /// <summary>
    /// Application identifier followed by "&amp;invitedby=" and this device's id; set in Start and
    /// placed inside the shared link's query.
    /// </summary>
    string androidfallbacklink;
    string link;
    string uid;
    /// <summary>
    /// Raised when this player's Refer_by child arrives; Update pays the click reward only while it
    /// equals exactly 1.
    /// </summary>
    int clickReferralCounter = 0;
    /// <summary>
    /// Invitees counted from this player's Refer_count but not yet paid; Update turns it into money
    /// at 100 each and clears it.
    /// </summary>
    int sendReferralCounter = 0;
    bool afterLoginCalled = false;
    /// <summary>
    /// Cleared while a reward popup is open so Update does not open another; the popup's callback
    /// sets it back.
    /// </summary>
    bool popupShow = true;

    DatabaseReference reference;

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The link event is static, so the handler is removed here to stop callbacks into a
        // destroyed instance.
        DynamicLinks.DynamicLinkReceived -= OnDynamicLink;
    }

    // When the app starts, check to make sure that we have
    // the required dependencies to use Firebase, and if not,
    // add them if possible.
    Firebase.DependencyStatus dependencyStatus = Firebase.DependencyStatus.UnavailableOther;

    void Awake()
    {
        // When dependencies are missing, initialization waits for the async fix, and its
        // continuation runs on the captured synchronization context rather than a worker thread.
        dependencyStatus = Firebase.FirebaseApp.CheckDependencies();
        if (dependencyStatus != Firebase.DependencyStatus.Available)
        {
            Firebase.FirebaseApp.FixDependenciesAsync().ContinueWith(task =>
            {
                dependencyStatus = Firebase.FirebaseApp.CheckDependencies();
                if (dependencyStatus == Firebase.DependencyStatus.Available)
                {
                    InitializeFirebase();
                }
                else
                {
                    SELVILINDebug.LogError(
                      "Could not resolve all Firebase dependencies: " + dependencyStatus);
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
        else
        {
            InitializeFirebase();
        }

    }

    void Start()
    {
        // The device id is the key under /users and the invitedby value in links, so it must be
        // set before AfterLogIn builds paths from it.
        uid = Utility.GetDeviceId();

        androidfallbacklink = Application.identifier + "&invitedby=" + uid;

        AfterLogIn();
    }

    #region Firebase event handler

    void HandleReferByAdded(object sender, ChildChangedEventArgs args)
    {
        if (args.DatabaseError != null)
        {
            SELVILINDebug.LogError(args.DatabaseError.Message);
            return;
        }

        // ChildAdded fires once for each existing child and for each new one; only Refer_by
        // matters here, and its value is the inviter's device id.
        if(args.Snapshot.Key.ToString() == "Refer_by")
        {
            string referrerUid = args.Snapshot.Value.ToString();
            SELVILINDebug.Log("Add 100 money for clicking referral");
            clickReferralCounter++;
            string referrerCounter = string.Empty;

            // Read-then-write of the inviter's counter: a stored Refer_count of 2 is parsed and
            // written back as 3.
            FirebaseDatabase.DefaultInstance
            .GetReference("/users/" + referrerUid + "/Refer_count/")
            .GetValueAsync().ContinueWith(task =>
            {
                if (task.IsFaulted)
                {
                }
                else if (task.IsCompleted)
                {
                    DataSnapshot snapshot = task.Result;
                    referrerCounter = snapshot.Child("/").Value.ToString();

                    FirebaseDatabase.DefaultInstance
                    .GetReference("/users/" + referrerUid).Child("Refer_count")
                    .SetValueAsync(int.Parse(referrerCounter) + 1);
                }
            });
        }
    }

    void HandleReferCountAdded(object sender, ChildChangedEventArgs args)
    {
        if (args.DatabaseError != null)
        {
            SELVILINDebug.LogError(args.DatabaseError.Message);
            return;
        }

        if (args.Snapshot.Key.ToString() == "Refer_count")
        {
            // Each unit of Refer_count stands for one invitee; a value of 3 adds 3 to
            // sendReferralCounter, which Update later pays as 300.
            int referCount = int.Parse(args.Snapshot.Value.ToString());

            if(args.Snapshot.Value.ToString() != "0")
            {
                for(int i = 1; i <= referCount; i++)
                {
                    SELVILINDebug.Log("Add 100 money for sending referral");
                    sendReferralCounter++;
                }

                // Resetting this player's own Refer_count to 0 after counting keeps the same
                // invitees from being rewarded again on a later launch.
                FirebaseDatabase.DefaultInstance
                    .GetReference("/users/" + uid).Child("Refer_count")
                    .SetValueAsync(0);
            }
        }
    }

    #endregion

    void Update()
    {
        // Rewards are only offered on the Menu scene, and popupShow keeps later frames from
        // opening further alerts while one is up.
        if(SceneManager.GetActiveScene().name == "Menu" && popupShow)
        {
            //check if popup from firebase is need to show
            if (clickReferralCounter == 1 &&
                Singleton<ProfileManager>.Instance.WelcomeMoneyAdded)
            {
                // The click reward also waits for ProfileManager's WelcomeMoneyAdded; the counter
                // is reset only inside the callback, so the 100 is paid once, when the callback
                // runs.
                popupShow = false;
                Popup.Alert(GameObject.Find("Canvas"),
                    "Awesome!!!", "Play alongside your friend! \n " +
                    "Here's your 100 free money to celebrate!!", delegate
                    {
                        Singleton<ProfileManager>.Instance.AddMoney(100);
                        clickReferralCounter = 0;
                        popupShow = true;
                    });
            }

            if (sendReferralCounter > 0)
            {
                popupShow = false;
                // The amount is captured before the counter is cleared below, so invitees counted
                // while this popup is open go into a later popup; 2 pending gives 200.
                int moneyToAdd = sendReferralCounter * 100;
                Popup.Alert(GameObject.Find("Canvas"),
                    "Awesome!!!", "Your friend also started playing " +
                    "through your referral \n" +
                    "Here's your (" + sendReferralCounter + " X 100) " +
                    "free money to celebrate!!", delegate
                {
                    Singleton<ProfileManager>.Instance.AddMoney(moneyToAdd);
                    popupShow = true;
                });

                sendReferralCounter = 0;
            }
        }
           
    }

    private void InitializeFirebase()
    {
        // Set up link listener.
        if (!PlayerPrefsX.HasKey("PlayerCreated"))
        {
            // The link listener is only attached before a player record exists, so only links
            // received before setup can set the referrer.
            DynamicLinks.DynamicLinkReceived += OnDynamicLink;
        }

        // Points the database client at the project URL from Constants when running in the editor.
        FirebaseEditorExtensions.SetEditorDatabaseUrl(FirebaseApp.DefaultInstance,
            Constants.firebaseDatabaseUrl);

        reference = FirebaseDatabase.DefaultInstance.RootReference;
        
    }

    private void OnDynamicLink(object sender, EventArgs args)
    {
        var dynamicLinkEventArgs = args as ReceivedDynamicLinkEventArgs;
        SELVILINDebug.Log("Received dynamic link: " +
                dynamicLinkEventArgs.ReceivedDynamicLink.Url.OriginalString);

        // The whole URL string is parsed, so an invitedby key anywhere in it, including inside the
        // nested id value built by CreateDynamicLinkComponents, is found.
        Dictionary<string, string> dicQuery = Utility.ParseQueryString(dynamicLinkEventArgs.ReceivedDynamicLink.Url.OriginalString);

        // Only a non-empty inviter id is stored; AfterLogIn reads it when it creates the player
        // record.
        if(dicQuery.ContainsKey("invitedby") && dicQuery["invitedby"] != string.Empty)
        {
            PlayerPrefsX.SetString("ReferrerUID", dicQuery["invitedby"]);
            SELVILINDebug.Log("Referrer UID: " + dicQuery["invitedby"]);
        }
        
    }

    public void AfterLogIn()
    {
        // The record is created only when none exists in the database and this device has no
        // PlayerCreated flag.
        FirebaseDatabase.DefaultInstance.GetReference("/users/" + uid + "/").GetValueAsync().ContinueWith(task =>
        {
            if (task.IsFaulted)
            {
            }
            else if (task.IsCompleted)
            {
                DataSnapshot snapshot = task.Result;
                if (snapshot.Value == null && !PlayerPrefsX.HasKey("PlayerCreated"))
                {
                    FirebaseDatabase.DefaultInstance.RootReference.Child("users").Child(uid).Child("Refer_by").SetValueAsync(PlayerPrefsX.GetString("ReferrerUID"));
                    FirebaseDatabase.DefaultInstance.RootReference.Child("users").Child(uid).Child("Refer_count").SetValueAsync(0);

                    if (PlayerPrefsX.HasKey("ReferrerUID"))
                    {
                        // The listener is attached only when a referrer was stored; its Refer_by
                        // callback then credits both the inviter's count and this player's click
                        // reward.
                        FirebaseDatabase.DefaultInstance.GetReference("/users/" + uid).ChildAdded += HandleReferByAdded;
                    }

                    // Marks one-time setup done, which also stops InitializeFirebase from
                    // listening for links on later launches.
                    PlayerPrefsX.SetInt("PlayerCreated", 1);
                }
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());

        // Listens for this player's own Refer_count only when it is already non-zero, so
        // HandleReferCountAdded converts it into pending rewards.
        FirebaseDatabase.DefaultInstance.GetReference("/users/" + uid + "/Refer_count/").GetValueAsync().ContinueWith(task =>
        {
            if (task.IsFaulted)
            {
            }
            else if (task.IsCompleted)
            {
                DataSnapshot snapshot = task.Result;
                if (snapshot.Value != null && snapshot.Value.ToString() != "0")
                {
                    FirebaseDatabase.DefaultInstance.GetReference("/users/" + uid).ChildAdded += HandleReferCountAdded;
                }
            }
        });
    }

    Firebase.DynamicLinks.DynamicLinkComponents CreateDynamicLinkComponents()
    {

        // The id value carries the application identifier, "&invitedby=" and the device id; with
        // id "abc" the query ends "&invitedby=abc".
        link = "https://referral-host.example?id="+ androidfallbacklink;

        // Create the dynamic link.
        var components =
                new Firebase.DynamicLinks.DynamicLinkComponents(
                    new System.Uri(link), "YOUR_SUBDOMAIN.app.goo.gl")
        {
            IOSParameters = new Firebase.DynamicLinks.IOSParameters(Application.identifier),

            AndroidParameters = new Firebase.DynamicLinks.AndroidParameters(Application.identifier)
        };

        return components;

    }

    public string CreateAndDisplayLongLink()
    {
        var components = CreateDynamicLinkComponents();

        SELVILINDebug.Log("Long dynamic link: " + components.LongDynamicLink);

        // The long link is returned synchronously as an absolute URI string.
        return components.LongDynamicLink.AbsoluteUri.ToString();
    }

    public void CreateAndDisplayShortLink(Firebase.DynamicLinks.DynamicLinkOptions options)
    {
        var components = CreateDynamicLinkComponents();

        // The short link requires an async request; its result is only logged, not returned to the
        // caller.
        DynamicLinks.GetShortLinkAsync(components, options).ContinueWith(task =>
        {
            if (task.IsCanceled)
            {
                SELVILINDebug.Log("Short link creation canceled");
            }
            else if (task.IsFaulted)
            {
                SELVILINDebug.Log(string.Format(
                        "Short link creation failed {0}", task.Exception.ToString()));
            }
            else
            {
                // Display the short link created and log it to the console.
                var result = task.Result;
                SELVILINDebug.Log(string.Format("Generated short link {0}",
                        result.Url));
                // Warnings are copied into a list so they can be counted before logging.
                var warnings = new List<string>(result.Warnings);
                if (warnings.Count > 0)
                {
                    SELVILINDebug.Log("Warnings:");
                    foreach (var warning in warnings)
                    {
                        SELVILINDebug.Log("  " + warning);
                    }
                }
            }
        });
    }
}
