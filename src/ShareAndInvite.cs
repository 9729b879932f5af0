/*
 * Wires seven UI buttons to static share and review actions. Each action plays the click sound and
 * builds a message that embeds the long referral link from ReferralHandlerManager. It passes that
 * message to a web URL, the native share call, mail or the Facebook SDK, then records an analytics
 * event and a log line. The handlers are static, so they can run without a scene instance; only
 * Start needs the button fields assigned in the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShareAndInvite : MonoBehaviour 
{
	public Button whatsApp;
	public Button facebook;
	public Button twitter;
	public Button shareIntent;
	public Button googlePlus;
	public Button mailTo;
	public Button leaveAReview;

	// Use this for initialization
	void Start () 
	{
		// Start only subscribes the handlers. If a button field is unassigned, Start throws at
		// that line and the buttons after it get no listener.
		whatsApp.onClick.AddListener(ShareViaWhatsApp);
		facebook.onClick.AddListener(ShareViaFacebook);
		twitter.onClick.AddListener(ShareViaTwitter);
		shareIntent.onClick.AddListener(ShareViaIntent);
		googlePlus.onClick.AddListener(ShareViaGooglePlus);
		mailTo.onClick.AddListener(ShareViaMail);
		leaveAReview.onClick.AddListener(LeaveAReview);
	}

	public static void ShareViaWhatsApp()
	{
		SoundManager.Instance.PlayButtonClickSound();

		// The text and the link are escaped together so the newline and the link's characters stay
		// inside the single text query value.
		string _message = Utility.EscapeURL("I love this game.\n " + ReferralHandlerManager.Instance.CreateAndDisplayLongLink());

		Application.OpenURL("https://api.whatsapp.com/send?text=" + _message);
		Utility.SendAnalytics("ShareViaWhatsApp");
		SELVILINDebug.Log("Shared Via WhatsApp" + ReferralHandlerManager.Instance.CreateAndDisplayLongLink());
	}

	public static void ShareViaFacebook()
	{
		SoundManager.Instance.PlayButtonClickSound();
		FBAppRequest();
		Utility.SendAnalytics("ShareViaFacebook");
		SELVILINDebug.Log("Shared Via Facebook");
	}

	public static void ShareViaTwitter()
	{
		SoundManager.Instance.PlayButtonClickSound();

		string _message = Utility.EscapeURL("I love this game.\n " + ReferralHandlerManager.Instance.CreateAndDisplayLongLink()); 

		Application.OpenURL("https://twitter.com/intent/tweet?text=" + _message);
		Utility.SendAnalytics("ShareViaTwitter");
		SELVILINDebug.Log("Shared Via Twitter");
	}

	public static void ShareViaIntent()
	{
		SoundManager.Instance.PlayButtonClickSound();

		// This text is not escaped because it is passed as a method argument rather than appended
		// to a URL. The two empty strings fill the remaining parameters.
		NativeOSFeatures.Instance.ShareIntent("Download Mega Word Game!!", "I love this game.\n " + ReferralHandlerManager.Instance.CreateAndDisplayLongLink(),
			string.Empty, string.Empty);

		Utility.SendAnalytics("ShareViaIntent");
		SELVILINDebug.Log("Shared Via Intent");
	}

	public static void ShareViaGooglePlus()
	{
		SoundManager.Instance.PlayButtonClickSound();

		// Text and link are escaped separately because this share URL takes them as two query
		// parameters, url and text.
		string _message = Utility.EscapeURL("I love this game.");
		string _url = Utility.EscapeURL(ReferralHandlerManager.Instance.CreateAndDisplayLongLink());

		Application.OpenURL("https://plus.google.com/share?url=" + _url + "&text=" + _message);
		Utility.SendAnalytics("ShareViaGooglePlus");
		SELVILINDebug.Log("Shared Via GooglePlus");
	}

	public static void ShareViaMail()
	{
		SoundManager.Instance.PlayButtonClickSound();

		Utility.SendEmail(string.Empty, "Download Mega Word Game!!", "I love this game.\n " + ReferralHandlerManager.Instance.CreateAndDisplayLongLink());
		Utility.SendAnalytics("ShareViaMail");
		SELVILINDebug.Log("Shared Via Mail");
	}

	public static void LeaveAReview()
	{
		SoundManager.Instance.PlayButtonClickSound();
		// The store page is built from the running app's own identifier, so the link follows
		// whatever package id the build uses.
		Application.OpenURL("https://play.google.com/store/apps/details?id=" + Application.identifier);
		Utility.SendAnalytics("Review");
		SELVILINDebug.Log("Leave A Review In: " + Application.identifier);
	}
		
	public static void FBAppInvite()
	{
		// The referral link is the invite target, with a fixed preview image. The callback only
		// logs: it checks cancel first, then error, then a non-empty raw result, so a result with
		// none of these logs nothing.
		Facebook.Unity.FB.Mobile.AppInvite(new System.Uri(ReferralHandlerManager.Instance.CreateAndDisplayLongLink()),
			new System.Uri("https://i.ytimg.com/vi/NtgtMQwr3Ko/maxresdefault.jpg"),
			result =>
			{
				if (result.Cancelled)
				{
					// Handle cancel
					SELVILINDebug.Log("Invite Cancelled");
				}
				else if (!string.IsNullOrEmpty(result.Error))
				{
					// Handle error
					SELVILINDebug.Log("Error on invite!");
				}
				else if (!string.IsNullOrEmpty(result.RawResult))
				{
					// Success!
					SELVILINDebug.Log("Success on Invite");
				}
			}
		);
	}

	public static void FBAppRequest()
	{
        // The referral link is appended straight after the sentence with no separator. The null
        // arguments leave the optional request parameters unset, and the callback only logs the
        // raw response.
        Facebook.Unity.FB.AppRequest("Come play this great game!" + ReferralHandlerManager.Instance.CreateAndDisplayLongLink(),
			null, null, null, null, null, null, (result) => {
                SELVILINDebug.Log(result.RawResult);
            });
	}

	// Update is called once per frame
	void Update () 
	{

	}
}
