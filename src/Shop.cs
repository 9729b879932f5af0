/*
 * Builds the shop list at start from two sources. The first is the Unity IAP product catalog,
 * whose entries become IAP buttons rewarded by FulfillPurchaseFromCatalog1 or reported by
 * PurchaseFailedSupport. The second is a JSON list in Resources, whose entries are a timed free
 * claim, a rewarded video and hint packs paid with in-game money; FulfillPurchaseFromCatalog2
 * handles these locally. Reward amounts for the timed and video entries are read into fields
 * during Start, so those handlers depend on Start having run. Update polls the shared TimedRewards
 * timer to show a countdown and unlock the claim button.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using SimpleJSON;
using System;

public class Shop : MonoBehaviour
{
	public GameObject moneyBagPrefab;
	public GameObject moneyBagContainer;
	public GameObject shoppingItemPrefab;
	public GameObject productsContainer;

	private GameObject canvasGameobject;
	/// <summary>
	/// This is set only when the JSON has a timeReward entry. ClaimFreeMoney uses it, and Update
	/// uses it only when rewardTimeCounter is also set.
	/// </summary>
	private Button claimRewardButton;
	/// <summary>
	/// Points at the title Text of the timed item, so the title doubles as the countdown display.
	/// Null means there is no timed entry, and Update then does nothing.
	/// </summary>
	private Text rewardTimeCounter;
	private int timeBasedRewardMoney;
	private int videoBasedRewardMoney;
	/// <summary>
	/// DoCommonSetup counts items across both lists, so the alternate-row shading continues from
	/// the IAP items into the JSON items.
	/// </summary>
	private int totalProductCount;

	void Start()
	{
		canvasGameobject = GameObject.Find("Canvas");

		// A single money bag display is created under its own container, separate from the product
		// list.
		GameObject moneyBagObj = Instantiate(moneyBagPrefab);
		moneyBagObj.transform.SetParent(moneyBagContainer.transform,false);

		//Iterating through IAP Catalog
		ProductCatalog allProducts = ProductCatalog.LoadDefaultCatalog();

		// Each catalog product gets its own prefab copy whose IAPButton is set to the product's id
		// and type. The title and bananaCount children show the catalog's default title and
		// description.
		foreach(var product in allProducts.allProducts)
		{
			GameObject iapShoppingItem = Instantiate(shoppingItemPrefab);
			IAPButton iapButton = iapShoppingItem.GetComponent<IAPButton>();
			iapShoppingItem.transform.SetParent(productsContainer.transform, false);
			iapButton.productId = product.id;
			iapButton.buttonType = product.type;

			//Common setups
			Transform item = iapShoppingItem.transform.Find("item");
			DoCommonSetup(item);

			//Text config
			Transform titleText = item.transform.Find("title");
			titleText.GetComponent<Text>().text = product.defaultDescription.Title;

			Transform banana = item.transform.Find("bananaCount");
			banana.GetComponent<Text>().text = product.defaultDescription.Description.ToString();

			//Bind listeners
			iapShoppingItem.GetComponent<Button>().onClick.AddListener(() => {
				SoundManager.Instance.PlayButtonClickSound();
				Utility.SendAnalytics("Shop", iapButton.productId + "_clicked");
				LoaderManager.Instance.EnableLoader(GameObject.Find("Canvas"),LoaderManager.LoaderType.SimpleLoader);
			});

			iapButton.onPurchaseComplete.AddListener(FulfillPurchaseFromCatalog1);
			SELVILINDebug.Log(product.id);
			iapButton.onPurchaseFailed.AddListener(PurchaseFailedSupport);
		}


		//Others (not inside PC) products
		TextAsset jsonAsset = Resources.Load("ProductCatalog2") as TextAsset;
		JSONNode products = JSON.Parse(jsonAsset.text);

		foreach (JSONNode product in products.Children)
		{
			GameObject iapShoppingItem = Instantiate(shoppingItemPrefab);
			// The IAPButton on these copies is disabled because these entries are not store
			// products. Their click handler runs FulfillPurchaseFromCatalog2 instead.
			iapShoppingItem.GetComponent<IAPButton>().enabled = false;
			iapShoppingItem.transform.SetParent(productsContainer.transform, false);

			//Common setups
			Transform item = iapShoppingItem.transform.Find("item");
			DoCommonSetup(item);

			//Text config
			Text titleText = item.transform.Find("title").GetComponent<Text>();
			Text banana = item.transform.Find("bananaCount").GetComponent<Text>();

			// The type field selects the setup. An unknown type keeps the prefab's default texts.
			if (product["type"].Value == "timeReward")
			{
				// The timed item starts non-interactive; Update enables it once the timer reaches
				// zero.
				claimRewardButton = iapShoppingItem.GetComponent<Button>();
				claimRewardButton.interactable = false;
				rewardTimeCounter = titleText;
				titleText.text = "Claim Bananas";
				timeBasedRewardMoney = product["timeReward"].AsInt;
				banana.text = product["timeReward"].Value + " Bananas";
				// SetSiblingIndex(0) moves the item to the top of the list. The video entry does
				// the same, so whichever of the two comes later in the JSON ends up first.
				iapShoppingItem.transform.SetSiblingIndex(0);
			}
			else if (product["type"].Value == "videoReward")
			{
				titleText.text = "See Video";
				videoBasedRewardMoney = product["videoReward"].AsInt;
				banana.text = product["videoReward"].Value + " Bananas";
				iapShoppingItem.transform.SetSiblingIndex(0);
			}
			else if (product["type"].Value == "hint")
			{
				titleText.text = "Hint(s): " + product["hint"].Value;
			}

			// A positive money price replaces the reward text with the cost in red. For example,
			// money 500 shows "Banana: 500".
			if (product["money"].AsInt > 0)
			{
				banana.text = "Banana: " + product["money"].Value;
				banana.color = Color.red;
			}

			//Bind listeners
			iapShoppingItem.GetComponent<Button>().onClick.AddListener(() =>{FulfillPurchaseFromCatalog2(product); });
		}


		//Finally adjust container size for all items
		float singlePCItemHeight = shoppingItemPrefab.transform.GetComponent<RectTransform>().sizeDelta.y;
		// Container height is item height times the total item count, plus one spacing per item.
		// For example, 3 catalog and 4 JSON items of height 100 with spacing 10 give 700 + 70 =
		// 770.
		float itemsInPCHeight = singlePCItemHeight * allProducts.allProducts.Count;
		float itemsInOtherHeight = singlePCItemHeight * products.Count;
		float spacingHeight = (productsContainer.GetComponent<VerticalLayoutGroup>().spacing * (allProducts.allProducts.Count + products.Count));
		Vector2 containerSize = productsContainer.transform.GetComponent<RectTransform>().sizeDelta;
		containerSize.y = itemsInPCHeight + itemsInOtherHeight + spacingHeight;
		productsContainer.transform.GetComponent<RectTransform>().sizeDelta = containerSize;
	}

	private void DoCommonSetup(Transform item)
	{
		// The pre-increment makes the first item count 1. The 2nd, 4th and later even items get
		// the darker colour, and odd items keep the prefab colour.
		if ((++totalProductCount) % 2 == 0)
			item.GetComponent<Image>().color = Utility.ColorFromInt(168, 151, 151);
	}

	//Reward user for catalog products
	public void FulfillPurchaseFromCatalog1(Product product) 
	{
		// The loader is hidden before the null check, so it is cleared even when no product
		// arrives.
		LoaderManager.Instance.DisableLoader();
		if ( product != null  ) 
		{
			Utility.SendAnalytics("Shop", product.definition.id + "_completed");

			// Only the three listed ids grant money. Any other id is logged and grants nothing, so
			// a new catalog product needs its own case here.
			switch (product.definition.id) 
			{
				case "selvilin_5000_bananas":
					SELVILINDebug.Log("You Got 5,000 Bananas!");
					ProfileManager.Instance.AddMoney(5000);
					break;

				case "selvilin_10000_bananas":
					SELVILINDebug.Log("You Got 10,000 Bananas!");
					ProfileManager.Instance.AddMoney(10000);
					break;

				case "selvilin_50000_bananas":
					SELVILINDebug.Log("You Got 50,000 Bananas!");
					ProfileManager.Instance.AddMoney(50000);
					break;

				default:
					SELVILINDebug.Log(string.Format("Unrecognized productId \"{0}\"", product.definition.id));
					break;
			}
		}
	}

	public void PurchaseFailedSupport(Product product,PurchaseFailureReason reason)
	{
		LoaderManager.Instance.DisableLoader();
		if (product != null)
		{
			Utility.SendAnalytics("Shop", product.definition.id + "_failed");
		}

		// Each failure reason maps to a message for the alert. The popup appears for every
		// failure, user cancellation included.
		string msg = string.Empty;
		switch (reason)
		{
			case PurchaseFailureReason.DuplicateTransaction:
				msg = "Duplicate transaction error";
				break;

			case PurchaseFailureReason.ExistingPurchasePending:
				msg = "A purchase was already in progress when a new purchase was requested";
				break;

			case PurchaseFailureReason.PaymentDeclined:
				msg = "There was a problem with the payment";
				break;

			case PurchaseFailureReason.ProductUnavailable:
				msg = "The product is not available to purchase on the store";
				break;

			case PurchaseFailureReason.PurchasingUnavailable:
				msg = "The system purchasing feature is unavailable or purchasing may be disabled in device settings";
				break;

			case PurchaseFailureReason.SignatureInvalid:
				msg = "Signature validation of the purchase's receipt failed";
				break;

			case PurchaseFailureReason.UserCancelled:
				msg = "You seem to have canceled the purchase";
				break;

            case PurchaseFailureReason.Unknown:
                msg = "Some error occured while purchasing";
                break;

			default:
				msg = "Encountered an error while purchasing";
				break;

		}

		Popup popup = Popup.Alert(GameObject.Find("Canvas"), "Purchase Failed!", msg, null);
		popup.SetPopupHeight(240f);
		SELVILINDebug.Log("This product Was failed to purchase due to: " + msg);
	}

	//Reward user for other products
	public void FulfillPurchaseFromCatalog2(JSONNode product)
	{
		if (product != null)
		{
			// success stays false for the video case and for unknown types. infoMsg stays empty
			// for those cases and for the timed claim, so no alert appears for them.
			bool success = false;
			string infoMsg = string.Empty;
			string failMsg = "Not enough bannana!!!";
            SoundManager.Instance.PlayButtonClickSound();
			Utility.SendAnalytics("Shop", product["type"].Value);

			switch (product["type"].Value)
			{
				case "timeReward":
					success = ClaimFreeMoney();
					infoMsg = string.Empty;
					break;

				case "videoReward":
					VideoBasedReward();
					infoMsg = string.Empty;
					break;

				case "hint":
					// AddHint receives the hint count and the money price. Its boolean result
					// picks either the confirmation text or the not-enough-money text.
					success = ProfileManager.Instance.AddHint(product["hint"].AsInt, product["money"].AsInt);
					infoMsg = success ? "Hints added: " + product["hint"].AsInt + "\nMoney deducted: " + product["money"].AsInt : failMsg;
					break;

				default:
					SELVILINDebug.Log(string.Format("Unrecognized product \"{0}\"", product["type"]));
					break;
			}

			if (infoMsg != string.Empty)
			{
				Popup.Alert(canvasGameobject,
							success ? "Awesome !!!" : "Oops !!!",
							infoMsg, null);
			}
		}
	}

	//Reward for video
	public void VideoBasedReward()
	{
		if (AdManager.Instance.IsRewardBasedVideoAvailable)
		{
			// Money is added only in the ad's completion callback, and only when
			// RewardVideoCompleted is true, so a video that is not completed grants nothing.
			AdManager.Instance.ShowRewardBasedVideoAd(() =>
			{
				bool rewarded = AdManager.Instance.RewardVideoCompleted;

				if (rewarded)
				{
					ProfileManager.Instance.AddMoney(videoBasedRewardMoney);
				}
			});
		}
		else
		{
			Popup popup = Popup.Alert(canvasGameobject, "Oops !!!", "No video to show.\nTry after some time.", null);
			popup.SetPopupHeight(150f);
		}
	}

	public bool ClaimFreeMoney()
	{
		// Grants the amount read from the JSON in Start, then calls Claim and Reset on the shared
		// TimedRewards instance. It locks the button until Update sees the timer reach zero again,
		// and it always returns true.
		ProfileManager.Instance.AddMoney(timeBasedRewardMoney);
		com.rjs.dailyrewards.TimedRewards.Instance.Claim();
		com.rjs.dailyrewards.TimedRewards.Instance.Reset();
		claimRewardButton.interactable = false;

		return true;
	}

	void Update()
	{
		if (rewardTimeCounter != null)
		{
			// While time remains, the title shows hours, minutes and seconds without zero padding,
			// e.g. 1:5:9 for 1 h 5 min 9 s. At zero or below, it shows the claim prompt and
			// enables the button on every frame.
			if (com.rjs.dailyrewards.TimedRewards.Instance.timer.TotalSeconds > 0)
			{
				rewardTimeCounter.text = "Wait For " + 
										com.rjs.dailyrewards.TimedRewards.Instance.timer.Hours.ToString() + ":" +
										com.rjs.dailyrewards.TimedRewards.Instance.timer.Minutes.ToString() + ":" + 										com.rjs.dailyrewards.TimedRewards.Instance.timer.Seconds.ToString();
			}
			else
			{
				rewardTimeCounter.text = "Tap To Claim";
				claimRewardButton.interactable = true;
			}
		}
	}
}
