using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using com.rjs.dailyrewards;
using Firebase.Messaging;

public class ManagerInitializer : MonoBehaviour {

    private bool assetPreloaded;


    void Awake() {
        FBHelper.Init();
    }

    void Start() {

        if (Constants.systemMonitor) {
            SystemMonitor sysMon = SystemMonitor.Instance;
        }
        

        BackButtonManager back = BackButtonManager.Instance;
        ReferralHandlerManager referralHandler = ReferralHandlerManager.Instance;
        ProfileManager profile = ProfileManager.Instance;
        LevelManager level = LevelManager.Instance;
        AdManager ad = AdManager.Instance;
        SoundManager sm = SoundManager.Instance;
        TimedRewards timedReward = TimedRewards.Instance;
        timedReward.ResetMaxTime(Constants.freeRewardTime);
        LoaderManager lm = LoaderManager.Instance;
        NotificationManager nm = NotificationManager.Instance;

        Singleton<LoaderManager>.Instance.EnableLoader(GameObject.Find("Canvas"), LoaderManager.LoaderType.ResourceLoader);

        InitializeFCM();

        // ADS INIT

        string appId = null;
#if UNITY_ANDROID
            appId = Constants.androidUnityAdID;
#endif

        if (Advertisement.isSupported) {
            if (!Advertisement.isInitialized) {
                Advertisement.Initialize(appId, Constants.testMode);

               
            }
        }

        if (NativeOSFeatures.Instance == null) {
            GameObject osGameObject = new GameObject();
            osGameObject.SetActive(false);
            NativeOSFeatures osFeatures = osGameObject.AddComponent<NativeOSFeatures>();
            osFeatures.name = "NativeOSFeatures";
            osFeatures.verbose = Constants.testMode;
            osGameObject.SetActive(true);
            SELVILINDebug.Log("An instance of 'NativeOSFeatures' is created with DontDestroyOnLoad.");
        }
    }

    private void InitializeFCM() {

        FirebaseMessaging.MessageReceived += OnMessageReceived;
        FirebaseMessaging.TokenReceived += OnTokenReceived;

        SELVILINDebug.Log("Firebase Messaging Initialized");
    }

    public void OnMessageReceived(object sender, MessageReceivedEventArgs e) {
        SELVILINDebug.Log("Received a new message");
        var notification = e.Message.Notification;
        if (notification != null) {
            SELVILINDebug.Log("title: " + notification.Title);
            SELVILINDebug.Log("body: " + notification.Body);
        }
        if (e.Message.From.Length > 0)
            SELVILINDebug.Log("from: " + e.Message.From);
        if (e.Message.Data.Count > 0) {
            SELVILINDebug.Log("data:");
            foreach (KeyValuePair<string, string> iter in e.Message.Data) {
                SELVILINDebug.Log("  " + iter.Key + ": " + iter.Value);
            }
            NotificationManager.Instance.Push(e.Message.Data);
        }
    }

    public void OnTokenReceived(object sender, TokenReceivedEventArgs token) {
        SELVILINDebug.Log("Received Registration Token: " + token.Token);
        NotificationManager.Instance.Token = token.Token;
    }

    public void PreloadAssets(UnityAction callback) {
        List<string> assetPaths = new List<string>();
        assetPaths.Add("Sprites/LEVEL_footer_1");
        assetPaths.Add("Sprites/LEVEL_footer_2");
        assetPaths.Add("Sprites/LEVEL_footer_sea");
        assetPaths.Add("Sprites/LEVEL_header_1");
        assetPaths.Add("Sprites/LEVEL_header_2");
        assetPaths.Add("Sprites/LEVEL_tile1");
        assetPaths.Add("Sprites/LEVEL_tile2_part1");
        assetPaths.Add("Sprites/LEVEL_tile2_part2");
        assetPaths.Add("Sprites/LEVEL_tile3_part1");
        assetPaths.Add("Sprites/LEVEL_tile3_part2");
        assetPaths.Add("Sprites/kong_spritesheet1");
        assetPaths.Add("Sprites/SELVILIN_spritesheet1");
        LoaderManager.Instance.LoadResourceWithCallback<Sprite>(assetPaths, (List<Sprite> assets) => {
            LoaderManager.Instance.sprites = assets;
            LoaderManager.Instance.DisableLoader();
            callback();
        });
    }

    private void Update() {
        if(!BackendHelper.updateAvailable && !assetPreloaded) {
            PreloadAssets(() => {
                SoundManager.Instance.Init();
                SceneManager.LoadScene("Menu");

                if (PlayerPrefsX.GetBool("PlayGamesAuthenticated") && !PlayGamesHelper.Authenticated) {
                    PlayGamesHelper.AuthenticateUser(null, null);
                }

                if (FBHelper.IsLoggedIn) {
                    FBHelper.FBAfterLoginTasks(null);
                }
            });
            BackendHelper.updateAvailable = true;
            assetPreloaded = true;
        }
    }
}
