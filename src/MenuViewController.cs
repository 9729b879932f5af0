/*
 * Handles the main menu buttons: play, settings, shop, profile, share, exit, cloud save and load,
 * Play Games and Facebook. Each panel toggle flips its panel and registers or deregisters the same
 * method with BackButtonManager under the panel's name, so the back button closes whatever is
 * open. Settings toggles write to ProfileManager's settings only when the value differs. Cloud
 * actions and Facebook login ask for sign-in through a confirmation popup when needed, then
 * continue with the same action.
 */
using SimpleJSON;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SocialPlatforms.GameCenter;
using UnityEngine.UI;

public class MenuViewController : MonoBehaviour
{
    public GameObject settingsPanel;
    public GameObject shopPanel;
    public GameObject profilePanel;
    public GameObject exitPanel;
    public GameObject sharePanel;
    public ToggleExtended musicToggle;
    public ToggleExtended soundToggle;
    public ToggleExtended notificationToggle;
    
    public RawImage userPicture;

    // Use this for initialization
    void Start()
    {        
    }

    public void PlayButton()
    {
        SoundManager.Instance.PlayButtonClickSound();
        LevelManager.Instance.GoToMap();
        Utility.SendAnalytics("Play");
    }

    /// <summary>
    /// activeInHierarchy also depends on parents, so with an inactive parent the panel reads as
    /// closed and each call sets it active again.
    /// </summary>
    public void ToggleSharePanel()
    {
        sharePanel.SetActive(!sharePanel.activeInHierarchy);

        SoundManager.Instance.PlayButtonClickSound();

        if (sharePanel.activeInHierarchy)
        {
            // Passing this method as the handler means the back button calls it again, which
            // closes the panel and deregisters it.
            BackButtonManager.Instance.RegisterForBackButton(false, sharePanel.name, ToggleSharePanel);
            Utility.SendAnalytics("Share");
        }
        else
        {
            BackButtonManager.Instance.DeregisterForBackButton(sharePanel.name);
        }
    }

    public void ToggleSettingsPanel()
    {
        settingsPanel.SetActive(!settingsPanel.activeInHierarchy);

        // The user's picture is shown only when logged in and a picture exists. Otherwise the
        // holder keeps its current state.
        if (FBHelper.IsLoggedIn && FBHelper.UserPicture != null)
        {
            userPicture.texture = FBHelper.UserPicture;
            userPicture.transform.parent.gameObject.SetActive(true);
        }

        // The toggles are refreshed from stored settings on every open and close.
        musicToggle.isOn = ProfileManager.Instance.Settings.MusicEnabled;
        soundToggle.isOn = ProfileManager.Instance.Settings.SoundEnabled;
        notificationToggle.isOn = ProfileManager.Instance.Settings.NotificationEnabled;

        SoundManager.Instance.PlayButtonClickSound();

        if (settingsPanel.activeInHierarchy)
        {
            BackButtonManager.Instance.RegisterForBackButton(false, settingsPanel.name, ToggleSettingsPanel);
            Utility.SendAnalytics("Settings");
        }
        else
        {
            BackButtonManager.Instance.DeregisterForBackButton(settingsPanel.name);
        }
    }

    /// <summary>
    /// Setting isOn above would leave these methods with nothing to change, so a call with matching
    /// values plays no sound and sends no analytics.
    /// </summary>
    public void SetMusicSettings()
    {
        if (ProfileManager.Instance.Settings.MusicEnabled != musicToggle.isOn)
        {
            ProfileManager.Instance.Settings.MusicEnabled = musicToggle.isOn;
            SoundManager.Instance.PlayButtonClickSound();
            Utility.SendAnalytics("Settings", "MusicToggle");
        }
    }

    public void SetSoundSettings()
    {
        if (ProfileManager.Instance.Settings.SoundEnabled != soundToggle.isOn)
        {
            ProfileManager.Instance.Settings.SoundEnabled = soundToggle.isOn;
            SoundManager.Instance.PlayButtonClickSound();
            Utility.SendAnalytics("Settings", "SoundToggle");
        }
    }

    public void SetNotificationSettings()
    {
        if (ProfileManager.Instance.Settings.NotificationEnabled != notificationToggle.isOn)
        {
            ProfileManager.Instance.Settings.NotificationEnabled = notificationToggle.isOn;
            SoundManager.Instance.PlayButtonClickSound();
            Utility.SendAnalytics("Settings", "NotificationsToggle");
        }
    }

    public void SaveToCloud()
    {
        SoundManager.Instance.PlayButtonClickSound();
        
        if (PlayGamesHelper.Authenticated)
        {
            // The load runs first, and the save is issued only from its callback, after the load
            // completes.
            GameData.LoadFromCloud(false, (a) => { GameData.SaveToCloud(true); });
        }
        else
        {
            // Declining passes null, so nothing happens. After a successful sign-in, the same
            // load-then-save chain runs.
            Popup confirmPopup = Popup.Confirm(
                GameObject.Find("Canvas"),
                "Hold On!!!",
                "Do you want to Sign In first to activate Save and Load features?", 
                () =>
                {

                    PlayGamesHelper.AuthenticateUser(
                        () => { GameData.LoadFromCloud(false, (a) => { GameData.SaveToCloud(true); }); }, null);
                }, 
                null);
            
            confirmPopup.SetPopupHeight(100);
        }
    }

    public void LoadFromCloud()
    {
        SoundManager.Instance.PlayButtonClickSound();
        
        if (PlayGamesHelper.Authenticated)
        {
            // Unlike SaveToCloud, this passes true and has no follow-up callback.
            GameData.LoadFromCloud(true);
        }
        else
        {
            Popup confirmPopup = Popup.Confirm(
                GameObject.Find("Canvas"),
                "Hold On!!!",
                "Do you want to Sign In first to activate Save and Load features?", 
                () =>
                {
                    PlayGamesHelper.AuthenticateUser(() => { GameData.LoadFromCloud(true); }, null);
                }, 
                null);
            
            confirmPopup.SetPopupHeight(100);
        }
    }

    public void GPGLogin()
    {
        SoundManager.Instance.PlayButtonClickSound();
        Utility.SendAnalytics("Settings", "GPGLogin");
        PlayGamesHelper.AuthenticateUser();
    }
    
    public void ShowLeaderBoard()
    {
        SoundManager.Instance.PlayButtonClickSound();
        Utility.SendAnalytics("Settings", "Leaderboard");
        PlayGamesHelper.LeaderBoard();
    }
    
    public void ShowAchievements()
    {
        SoundManager.Instance.PlayButtonClickSound();
        Utility.SendAnalytics("Settings", "Achievements");
        PlayGamesHelper.Achievements();
    }

    /// <summary>
    /// Logging in is delegated to the Scores component on the profile panel. The callback only
    /// updates this menu's picture.
    /// </summary>
    public void FBLogin()
    {
        SoundManager.Instance.PlayButtonClickSound();
        Utility.SendAnalytics("Settings", "FBConnect");
        
        if (!FBHelper.IsLoggedIn)
        {
            profilePanel.GetComponent<Scores>().DoFacebookLogin(() =>
            {
                if (FBHelper.UserPicture != null)
                {
                    userPicture.texture = FBHelper.UserPicture;
                    userPicture.transform.parent.gameObject.SetActive(true);
                }
            });
        }
        else
        {
            // When already logged in, the button offers a logout confirmation that shows the
            // shortened user name.
            Popup confirmLogoutPopup = Popup.Confirm(
                GameObject.Find("Canvas"),
                "Facebook Connected!",
                "Logged in as : " + Utility.GetShortName(FBHelper.UserName) + "\nDisconnect?",
                () =>
                {
                    // After logout, the whole picture holder is hidden, not just its texture.
                    FBHelper.DoFBLogout(() =>
                        {
                            userPicture.transform.parent.gameObject.SetActive(false);
                        }
                    );
                }, null);

            confirmLogoutPopup.SetPopupHeight(120f);
        }
    }

    /// <summary>
    /// Same toggle and back-button pattern as the share panel.
    /// </summary>
    public void ToggleShopPanel()
    {
        shopPanel.SetActive(!shopPanel.activeInHierarchy);

        SoundManager.Instance.PlayButtonClickSound();

        if (shopPanel.activeInHierarchy)
        {
            BackButtonManager.Instance.RegisterForBackButton(false, shopPanel.name, ToggleShopPanel);
            Utility.SendAnalytics("Shop");
        }
        else
        {
            BackButtonManager.Instance.DeregisterForBackButton(shopPanel.name);
        }
    }
    
    public void ToggleProfilePanel()
    {
        profilePanel.SetActive(!profilePanel.activeInHierarchy);

        SoundManager.Instance.PlayButtonClickSound();

        if (profilePanel.activeInHierarchy)
        {
            BackButtonManager.Instance.RegisterForBackButton(false, profilePanel.name, ToggleProfilePanel);
            Utility.SendAnalytics("Profile");
        }
        else
        {
            BackButtonManager.Instance.DeregisterForBackButton(profilePanel.name);
        }
    }

    /// <summary>
    /// Opens a mail with the configured address and subject and an empty body.
    /// </summary>
    public void OpenFeedbackEmail()
    {
        Utility.SendEmail(Constants.feedbackMail, Constants.feedbackSubject, string.Empty);
        SoundManager.Instance.PlayButtonClickSound();
        Utility.SendAnalytics("Settings", "Feedback");
    }

    /// <summary>
    /// Only activates the panel. No back-button registration is made here.
    /// </summary>
    public void OpenExitPanel()
    {
        exitPanel.SetActive(true);
    }
    
    // Update is called once per frame
    void Update()
    {
    }
}
