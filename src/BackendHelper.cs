/*
 * Posts forms to the game backend and hands the parsed JSON reply to a callback. Each public
 * method fills a WWWForm with an action field and its data, then runs RequestBackEnd as a
 * coroutine on the LevelManager singleton, so that object must be alive until the reply arrives.
 * StoreFcmToken also checks the reply's version against the app's. GetFBFriendsProgress reshapes
 * the reply into a flat friend array and a per-level best-score table.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using System;
using SimpleJSON;

public class BackendHelper : MonoBehaviour {
	/// <summary>
	/// Starts true and is cleared unless the backend reports a version newer than
	/// Application.version, so a failed request or parse lets play go on.
	/// </summary>
	public static bool updateAvailable = true;

	/// <summary>
	/// Adds the Facebook and social ids only when they were saved earlier, so a first launch sends
	/// only the token, device, version and language.
	/// </summary>
	public static void StoreFcmToken(string token, UnityAction<JSONNode> callback = null) {
		WWWForm form = new WWWForm();

		form.AddField("action", "storeFcmToken");
		form.AddField("token", token);
		form.AddField("device", "ap");
		form.AddField("appVer", Application.version);
		form.AddField("lang", "en");
		if (PlayerPrefsX.HasKey("FbUserId")) {
			form.AddField("fbId", PlayerPrefsX.GetString("FbUserId"));
		}
		if (PlayerPrefsX.HasKey("SocialUserId")) {
			form.AddField("gpgId", PlayerPrefsX.GetString("SocialUserId"));
		}
		Singleton<LevelManager>.Instance.StartCoroutine(RequestBackEnd(form, response => {
			// System.Version compares each part as a number, so app 1.2 against backend 1.10 gives
			// -1 and shows the popup. A null reply skips the check and clears updateAvailable.
			if (response != null && new Version(Application.version).CompareTo(new Version(response["version"].Value)) < 0) {
				Popup popup = Popup.Alert(GameObject.Find("Canvas"), "Alert!", "Please update first to continue", () => {
					ShareAndInvite.LeaveAReview();
					Application.Quit();
				});
				popup.SetPopupHeight(150);
			} else {
				updateAvailable = false;
			}
			// The callback runs in both branches with the raw reply, even while the update popup
			// is showing.
			if (callback != null) {
				callback(response);
			}
		}));
	}

	public static void StoreFBUserDetails(JSONNode userDetails, UnityAction<JSONNode> callback = null) {
		WWWForm form = new WWWForm();

		form.AddField("action", "storeFBUserDetails");
		form.AddField("fbId", userDetails["id"].Value);
		form.AddField("email", userDetails["email"].Value);
		form.AddField("name", userDetails["name"].Value);

		Singleton<LevelManager>.Instance.StartCoroutine(RequestBackEnd(form, callback));
	}

	public static void GetFBFriendsProgress(JSONNode fbData, UnityAction<JSONArray, JSONNode> callback = null) {
		string fbIds = string.Empty;
		JSONObject friendsPictureUrls = new JSONObject();

		for (int i = 0; i < fbData.Count; i++) {
			// Ids go out as one comma list with a trailing comma, for example a,b, for two
			// friends, while the picture URLs are kept by id to attach to the reply.
			fbIds += fbData[i]["id"].Value + ",";
			friendsPictureUrls.Add(fbData[i]["id"].Value, fbData[i]["picture"]["data"]["url"].Value);
		}

		WWWForm form = new WWWForm();

		form.AddField("action", "getFBFriendsProgress");
		form.AddField("fbIds", fbIds);

		Singleton<LevelManager>.Instance.StartCoroutine(RequestBackEnd(form, data => {
			JSONObject topFriendsByLevelData = new JSONObject();
			JSONArray allFriendsData = new JSONArray();

			// A null reply is read as an empty object, so the callback still runs, with empty
			// results.
			foreach (JSONNode friendData in (data ?? new JSONObject())["data"].Children) {
				string fullLevel = friendData["maxPlayedMapIndex"].Value + "_" + friendData["maxPlayedLevel"].Value;

				friendData.Add("pictureUrl", friendsPictureUrls[friendData["fbId"].Value]);
				allFriendsData.Add(friendData);

				// Keeps the highest totalScore per map_level key: friends at 2_5 with 300 and 500
				// leave the 500 entry, and on a tie the first one stays.
				if (topFriendsByLevelData[fullLevel] == null) {
					topFriendsByLevelData.Add(fullLevel, friendData);
				} else {
					if (topFriendsByLevelData[fullLevel]["totalScore"].AsInt < friendData["totalScore"].AsInt) {
						topFriendsByLevelData[fullLevel] = friendData;
					}
				}
			}
			if (callback != null) {
				callback(allFriendsData, topFriendsByLevelData);
			}
		}));
	}

	public static void StoreMaxPlayedDetails() {

		// Sends nothing without a Facebook login, since fbId is read from the current access
		// token.
		if (!FBHelper.IsLoggedIn) {
			return;
		}

		int maxPlayedMapIndex = GameData.GetMaxPlayedMapIndex();
		int maxPlayedLevel = GameData.GetMaxPlayedLevel(maxPlayedMapIndex);
		WWWForm form = new WWWForm();

		form.AddField("action", "storeFBProgress");
		form.AddField("fbId", FBHelper.UserId);
		form.AddField("maxPlayedMapIndex", maxPlayedMapIndex);
		form.AddField("maxPlayedLevel", maxPlayedLevel);
		form.AddField("totalScore", Singleton<ProfileManager>.Instance.Score);

		// No callback is given, so the reply is only logged.
		Singleton<LevelManager>.Instance.StartCoroutine(RequestBackEnd(form, null));
	}

	private static IEnumerator RequestBackEnd(WWWForm form, UnityAction<JSONNode> callback) {
		WWW www = new WWW(Constants.backEndUrl, form);

		yield return www;

		SELVILINDebug.Log("WWW Text: " + www.text + "\nWWW Error: " + www.error);

		try {
			if (callback != null) {
				callback(JSON.Parse(www.text));
			}
		} finally {
			www.Dispose();
		}
	}

	void Update() {

	}
}
