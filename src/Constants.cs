/*
 * Holds game-wide settings as statics, several of which switch on testMode, which follows whether
 * the build is a development build.
 */
using UnityEngine;

public class Constants : MonoBehaviour {
	public static bool systemMonitor = false;
	/// <summary>
	/// Static initializers run in textual order, so testMode must stay above every field that reads
	/// it, or those fields would see false.
	/// </summary>
	public static bool testMode = Debug.isDebugBuild;
	public static bool storeLog = false;
	public static string appNameInitial = "SELVILIN";
	public static string AppleID = "YOUR_APPLE_APP_ID";
	public static string iosUnityAdID = "YOUR_IOS_UNITY_ADS_GAME_ID";
	public static string androidUnityAdID = "YOUR_ANDROID_UNITY_ADS_GAME_ID";
	public static string adMobAppID = "YOUR_ADMOB_APP_ID";

	public static string adMobRewardVideoID = "YOUR_ADMOB_REWARD_VIDEO_ID";
	public static string adMobInterstitialID = "YOUR_ADMOB_INTERSTITIAL_ID";
	public static string adMobBannerID = "YOUR_ADMOB_BANNER_ID";

	public static string firebaseStorageUrl = "gs://YOUR_FIREBASE_PROJECT.appspot.com/";
	public static string firebaseDatabaseUrl = "https://YOUR_FIREBASE_PROJECT.firebaseio.com/";

	public static string feedbackMail = "support@feedback.example";
	public static string feedbackSubject = Application.productName + " Feedback";
	/// <summary>
	/// Test builds talk to the staging backend and production builds to the live one.
	/// </summary>
	public static string backEndUrl = testMode ? "https://staging.backend.example/dev/game/php/engine/" : "https://www.backend.example/game/engine/";
	public static readonly string[] game = { "FindTheAnswer", "CrossWord", "WordFinder", "WordMaker" };
	/// <summary>
	/// Both branches give 100, so the level cap is the same in every build.
	/// </summary>
	public static int maxPlayableLevel = testMode ? 100 : 100;
	public static int defaultMoney = 1000;
	public static int defaultHint = 0;
	public static int hintPrice = 50;
	public static int minNumberOfLetterInWord = 3;
	/// <summary>
	/// In test mode unlocking every level costs 2 instead of 200000.
	/// </summary>
	public static int unlockAllLevelsPrice = testMode ? 2 : 200000;
	/// <summary>
	/// Value in seconds: 10800 normally, 60 in test mode.
	/// </summary>
	public static float freeRewardTime = testMode ? 1f * 60 : 3f * 60 * 60;//3 hours
}
