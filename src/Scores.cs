/*
 * Shows the player's Facebook friends ranked by total score in a scroll list, along with the
 * logged-in user's name and picture. Start creates a scoreboard and, when already logged in,
 * starts loading. DoFacebookLogin logs in first when needed. The ShowFriendsScores coroutine waits
 * for FBHelper to report friends, or none, then rebuilds the list, sizes the scroll content and
 * hides the loader.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using SimpleJSON;

public class Scores : MonoBehaviour
{
    public GameObject scoreBoardPrefab;
    public GameObject scoreBoardContainer;
    public GameObject fbFriendProfilePrefab;
    public GameObject scrollRectContent;
    public GameObject fbLoginButton;
    public GameObject container;
    public RawImage userPicture;
    public Text noFriendsText;
    public Text currentUserText;

    /// <summary>
    /// Every field is assigned before the struct is added, which C# requires for a local struct.
    /// </summary>
    private struct FriendDetails
    {
        public string id;
        public string name;
        public int score;
    }
    
    /// <summary>
    /// Reused between runs and cleared after each list build.
    /// </summary>
    private List<FriendDetails> friendData = new List<FriendDetails>();

    // Use this for initialization
    void Start()
    {
        // Passing false keeps the prefab's local layout under the container.
        GameObject scoreBoard = Instantiate(scoreBoardPrefab);
        scoreBoard.transform.SetParent(scoreBoardContainer.transform, false);

        if (FBHelper.IsLoggedIn)
        {
            // Activate Loader
            LoaderManager.Instance.EnableLoader(
                FindObjectOfType<MenuViewController>().profilePanel, LoaderManager.LoaderType.SimpleLoader);

            StartCoroutine(ShowFriendsScores());
        }
    }

    /// <summary>
    /// Shows either the login button or the friends container, depending on login state.
    /// ShowFriendsScores calls it too, to refresh this after a login.
    /// </summary>
    void OnEnable()
    {
        fbLoginButton.SetActive(!FBHelper.IsLoggedIn);
        container.SetActive(FBHelper.IsLoggedIn);
    }

    public void Invite()
    {
        SoundManager.Instance.PlayButtonClickSound();
        Utility.SendAnalytics("Profile", "FBAppRequest");
        ShareAndInvite.FBAppRequest();
    }

    public void DoFacebookLogin()
    {
        DoFacebookLogin(null);
    }
    
    /// <summary>
    /// The loader goes on the profile panel when this object is active. Otherwise it goes on the
    /// settings panel, where the menu's Facebook button calls this.
    /// </summary>
    public void DoFacebookLogin(UnityAction callback = null)
    {
        SoundManager.Instance.PlayButtonClickSound();
        Utility.SendAnalytics("Profile", "FBConnect");

        if (!FBHelper.IsLoggedIn)
        {
            // Activate Loader
            if (gameObject.activeInHierarchy)
            {
                LoaderManager.Instance.EnableLoader(
                    FindObjectOfType<MenuViewController>().profilePanel, LoaderManager.LoaderType.SimpleLoader);
            }
            else
            {
                LoaderManager.Instance.EnableLoader(
                    FindObjectOfType<MenuViewController>().settingsPanel, LoaderManager.LoaderType.SimpleLoader);
            }

            // The coroutine is started on ProfileManager because Unity cannot start a coroutine on
            // an inactive GameObject. The callback runs as soon as the coroutine reaches its first
            // wait, before the friend list is filled.
            FBHelper.DoFBLogin(() =>
            {
                // Show Fb Friends Scores
                ProfileManager.Instance.StartCoroutine(ShowFriendsScores());
                if (callback != null)
                    callback();
            });
        }
        else
        {
            // Show Fb Friends Scores
            ProfileManager.Instance.StartCoroutine(ShowFriendsScores());
        }
    }

    /// <summary>
    /// Clears old rows and hides the status texts before waiting, so a re-run starts from an empty
    /// list.
    /// </summary>
    IEnumerator ShowFriendsScores()
    {
        OnEnable();
        
        Utility.DestroyChildren(scrollRectContent.transform);
        currentUserText.gameObject.SetActive(false);
        userPicture.gameObject.SetActive(false);
        noFriendsText.gameObject.SetActive(false);
        
        // Resumes once friends are loaded or FBHelper reports there are none.
        yield return new WaitUntil(() => FBHelper.AllFriends.Count > 0 || FBHelper.NoFbFriends);

        if (FBHelper.NoFbFriends)
        {
            noFriendsText.gameObject.SetActive(true);
        }
        else
        {
            foreach (JSONNode friend in FBHelper.AllFriends.Children)
            {
                FriendDetails fd;
                fd.id = friend["fbId"].Value;
                fd.name = friend["name"].Value;
                fd.score = friend["totalScore"].AsInt;
                friendData.Add(fd);
            }

            // Sorted in descending order of score: scores 120, 300 and 50 are listed as 300, 120,
            // 50.
            friendData.Sort((pair1, pair2) => pair2.score.CompareTo(pair1.score));

            foreach (FriendDetails fd in friendData)
            {
                SELVILINDebug.Log(fd.score + " : " + fd.id + " : " + fd.name);

                var go = Instantiate(fbFriendProfilePrefab);
                go.transform.SetParent(scrollRectContent.transform, false);

                // The picture is set only when the dictionary has entries and this friend's
                // texture is non-null.
                if (FBHelper.ProfilePictures.Count > 0 && FBHelper.ProfilePictures[fd.id] != null)
                {
                    go.transform.Find("picture").GetComponent<RawImage>().texture = FBHelper.ProfilePictures[fd.id];
                }

                go.transform.Find("name").GetComponent<Text>().text = fd.name;
                go.transform.Find("score").GetComponent<Text>().text = fd.score.ToString();
            }

            friendData.Clear();
        }

        // Content height is the count times the row height plus the count times the spacing. For
        // example, 5 friends with 80-unit rows and 10 spacing give 450.
        float height = fbFriendProfilePrefab.transform.GetComponent<RectTransform>().sizeDelta.y * FBHelper.AllFriends.Count;
        float spacingHeight = scrollRectContent.GetComponent<VerticalLayoutGroup>().spacing * FBHelper.AllFriends.Count;
        Vector2 contentSizeDelta = scrollRectContent.transform.GetComponent<RectTransform>().sizeDelta;
        contentSizeDelta.y = height + spacingHeight;
        scrollRectContent.transform.GetComponent<RectTransform>().sizeDelta = contentSizeDelta;

        currentUserText.gameObject.SetActive(true);
        currentUserText.text = "Logged in: " + Utility.GetShortName(FBHelper.UserName);

        if (FBHelper.UserPicture != null)
        {
            userPicture.texture = FBHelper.UserPicture;
            userPicture.gameObject.SetActive(true);
        }

        // Closes the loader opened by Start or DoFacebookLogin, on both the friends and no-friends
        // paths.
        LoaderManager.Instance.DisableLoader();
    }
    
    // Update is called once per frame
    void Update()
    {
    }
}
