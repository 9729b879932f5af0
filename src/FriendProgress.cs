using UnityEngine;
using UnityEngine.UI;

public class FriendProgress : MonoBehaviour {
	public Transform userPicture;
	public Transform userName;
	public Transform userScore;
	public Transform friendPicture;
	public Transform friendName;
	public Transform friendScore;

	/// <summary>
	/// Hidden until Initialize finds a friend's result to show for this level.
	/// </summary>
	void Awake() {
		gameObject.SetActive(false);
	}

	void Start() {

	}

	public void Initialize(int mapIndex, int levelIndex) {
		string fullLevel = mapIndex + "_" + levelIndex;
		// If user is not logged in to facebook OR there is no friend who has played the current level, destroy this object
		if (!FBHelper.IsLoggedIn || FBHelper.TopFriendsByLevel[fullLevel] == null) {
			Destroy(gameObject);
			return;
		}
		userPicture.GetComponent<RawImage>().texture = FBHelper.UserPicture;
		userName.GetComponent<Text>().text = FBHelper.UserName;
		userScore.GetComponent<Text>().text = Singleton<ProfileManager>.Instance.Score.ToString();
		// A friend whose picture has not finished downloading is shown without it.
		Texture2D picTexture;
		FBHelper.ProfilePictures.TryGetValue(FBHelper.TopFriendsByLevel[fullLevel]["fbId"].Value, out picTexture);
		if (picTexture != null) {
			friendPicture.GetComponent<RawImage>().texture = picTexture;
		}
		friendName.GetComponent<Text>().text = FBHelper.TopFriendsByLevel[fullLevel]["name"].Value;
		friendScore.GetComponent<Text>().text = FBHelper.TopFriendsByLevel[fullLevel]["totalScore"].Value;

		gameObject.SetActive(true);
	}

	void Update() {

	}
}
