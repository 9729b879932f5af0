/*
 * Static wrapper over the Facebook SDK that logs in, caches the user's details, friends and
 * profile pictures, and passes them to BackendHelper. DoFBLogin leads to FBAfterLoginTasks, which
 * fetches user details, stores them on the backend, then stores progress and runs the saved login
 * callback, while friend progress is fetched in parallel. While fetchingData is set, the friend
 * getters return empty collections instead of the cache.
 */
using UnityEngine;
using Facebook.Unity;
using System.Collections.Generic;
using UnityEngine.Events;
using SimpleJSON;

public class FBHelper {
	static UnityAction fbAuthCallbackAction;
	private static string oldUserID;
	private static bool fetchingData = false;
	private static JSONObject userData = new JSONObject();
	private static JSONArray allFriendsData = new JSONArray();
	private static JSONObject topFriendsByLevelData = new JSONObject();
	private static Dictionary<string, Texture2D> pictures = new Dictionary<string, Texture2D>();
	private static bool noFbFriends = false;

	public static void Init() {
		if (!FB.IsInitialized) {
			FB.Init(InitCallback, OnHideUnity);
		} else {
			FB.ActivateApp();
		}
	}

	private static void InitCallback() {
		if (FB.IsInitialized) {
			FB.ActivateApp();
		} else {
			SELVILINDebug.Log("Failed to Initialize the Facebook SDK");
		}
	}

	private static void OnHideUnity(bool isGameShown) {
		if (!isGameShown) {
			// Game time is paused while the SDK's UI hides the game and resumed when it returns.
			Time.timeScale = 0;
		} else {
			Time.timeScale = 1;
		}
	}

	public static string UserId {
		get {
			// Reads the current access token, so it needs an active login.
			return AccessToken.CurrentAccessToken.UserId;
		}
	}

	public static string UserName {
		get {
			return userData["name"].Value;
		}
	}

	public static Texture2D UserPicture {
		get {
			// Null until the picture has been downloaded.
			Texture2D picture;
			pictures.TryGetValue(UserId, out picture);
			return picture;
		}
	}

	public static string UserEmail {
		get {
			return userData["email"].Value;
		}
	}

	public static bool IsLoggedIn {
		get { return FB.IsLoggedIn; }
	}

	public static bool NoFbFriends {
		get {
			return noFbFriends;
		}
	}

	public static JSONNode TopFriendsByLevel {
		get {
			return fetchingData ? new JSONObject() : topFriendsByLevelData;
		}
	}

	public static JSONArray AllFriends {
		get {
			return fetchingData ? new JSONArray() : allFriendsData;
		}
	}

	public static Dictionary<string, Texture2D> ProfilePictures {
		get {
			return fetchingData ? new Dictionary<string, Texture2D>() : pictures;
		}
	}

	public static void DoFBLogin(UnityAction callback = null) {
		// The callback is wrapped to run once and then clear itself, and it fires only after the
		// backend store finishes, or at once if already logged in.
		fbAuthCallbackAction = () => {
			if (callback != null) {
				callback();
			}
			fbAuthCallbackAction = null;
		};
		if (!FB.IsLoggedIn) {
			List<string> permissions = new List<string> { "public_profile", "email", "user_friends" };
			FB.LogInWithReadPermissions(permissions, FBAfterLoginTasks);
		} else if (fbAuthCallbackAction != null) {
			fbAuthCallbackAction();
		}
	}

	public static void DoFBLogout(UnityAction callback = null) {
		if (FB.IsLoggedIn) {
			FB.LogOut();
			// The callback runs only when a logout actually took place.
			if (callback != null) {
				callback();
			}
		}
	}

	public static void FBAfterLoginTasks(ILoginResult result = null) {
		if (FB.IsLoggedIn) {
			if (PlayerPrefsX.HasKey("FbUserId")) {
				// The previously saved id is read before being overwritten, so a change of account
				// is detected and the user, friend and picture caches are reset.
				oldUserID = PlayerPrefsX.GetString("FbUserId");
			}
			PlayerPrefsX.SetString("FbUserId", AccessToken.CurrentAccessToken.UserId);

			if (UserId != oldUserID) {
				userData = new JSONObject();
				allFriendsData = new JSONArray();
				pictures = new Dictionary<string, Texture2D>();
			}

			// Do tasks after getting user details
			GetUserDetails(data => {
				BackendHelper.StoreFBUserDetails(data, a => {
					BackendHelper.StoreMaxPlayedDetails();
					if (fbAuthCallbackAction != null) {
						fbAuthCallbackAction();
					}
				});
				GetFBFriendsProgress();
			});
		} else {
			// A cancelled or failed login only hides the loader, and the saved login callback does
			// not run.
			Singleton<LoaderManager>.Instance.DisableLoader();
			SELVILINDebug.Log("User cancelled facebook login");
		}
	}

	private static void API(string api, HttpMethod method, UnityAction<JSONNode, Texture2D> callback = null, Dictionary<string, string> formData = null) {
		FB.API(api, method, data => {
			SELVILINDebug.Log(data.RawResult);
			if (callback != null) {
				// The raw result is logged and parsed, and the texture is passed on for picture
				// requests.
				callback(JSON.Parse(data.RawResult), data.Texture);
			}
		}, formData);
	}

	public static void GetUserDetails(UnityAction<JSONNode> callback = null) {

		// The cached details are reused only for the same user, and a fresh fetch calls back only
		// after the profile picture has downloaded.
		if (userData.Count == 0 || UserId != oldUserID) {
			API("/me?fields=id,name,email,picture.width(64).height(64).fields(url)", HttpMethod.GET, (JSONNode data, Texture2D t) => {
				userData = data.AsObject;
				SELVILINDebug.Log("UserUrl: " + data["picture"]["data"]["url"].Value);

				Singleton<LevelManager>.Instance.StartCoroutine(Utility.DownloadTexture(data["picture"]["data"]["url"].Value, (Texture2D texture) => {
					pictures[data["id"]] = texture;
					if (callback != null) {
						callback(data);
					}
				}));
			});
		} else {
			if (callback != null) {
				callback(userData);
			}
		}
	}

	public static void GetFBFriends(UnityAction<JSONNode, Texture2D> callback) {
		API("/me/friends?fields=picture.width(64).height(64).fields(url),name", HttpMethod.GET, callback);
	}

	public static void GetFBProfilePicTexture(string fbUserId, UnityAction<JSONNode, Texture2D> callback) {
		API("/" + fbUserId + "/picture?type=square&height=64&width=64", HttpMethod.GET, callback);
	}

	public static void GetFBFriendsProgress(UnityAction<JSONNode> callback = null) {

		if (allFriendsData.Count == 0 || UserId != oldUserID) {
			fetchingData = true;
			noFbFriends = false;
			GetFBFriends((friends, t) => {
				BackendHelper.GetFBFriendsProgress(friends["data"], (allFriends, topFriendsByLevel) => {
					topFriendsByLevelData = topFriendsByLevel.AsObject;
					allFriendsData = allFriends.AsArray;

					// With no friends no downloads start, so loading ends here.
					noFbFriends = allFriendsData.Count == 0;
					// Downloads run in the background and the callback below fires before they
					// finish. The count reaches the friend total on the last one, for example the
					// third of three, and then clears fetchingData.
					fetchingData = !noFbFriends;

					int count = 0;
					foreach (JSONObject friend in allFriendsData) {
						SELVILINDebug.Log("ImageUrl: " + friend["pictureUrl"]);
						Singleton<LevelManager>.Instance.StartCoroutine(Utility.DownloadTexture(friend["pictureUrl"], texture => {
							pictures[friend["fbId"]] = texture;
							if (++count == allFriendsData.Count) {
								fetchingData = false;
							}
						}));
					}

					if (callback != null) {
						callback(allFriendsData);
					}
				});
			});
		} else {
			if (callback != null) {
				callback(allFriendsData);
			}
		}
	}
}
