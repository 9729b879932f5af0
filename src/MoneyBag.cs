/*
 * Polls the profile's money every half second while enabled. When the shown amount changes it
 * swaps in the special icon, shakes it and plays a sound, and the next unchanged tick restores the
 * normal icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class MoneyBag : MonoBehaviour {
	public Image moneyIcon;
	public Sprite specialSprite;
	public Text moneyText;
	private Sprite normalSprite;
	private string oldMoneyText;
	private bool isApplicationQuitting = false;

	void Start() {
		normalSprite = moneyIcon.sprite;
	}

	public void RefreshMoney() {
		moneyText.text = Singleton<ProfileManager>.Instance.Money.ToString();
		if (moneyText.text != oldMoneyText)	{
			moneyIcon.sprite = specialSprite;
			AnimationsHelper.ShakeNZoom(moneyIcon.gameObject);
			oldMoneyText = moneyText.text;

			Singleton<SoundManager>.Instance.PlayMoneySound();
		} else {
			moneyIcon.sprite = normalSprite;
		}
	}

	void OnDisable() {
		// While the application is quitting the final refresh is skipped, and the repeating poll
		// is always stopped.
		if (!isApplicationQuitting) {
			RefreshMoney();
		}
		CancelInvoke("RefreshMoney");
	}

	void OnEnable() {
		// Seeding the old text means enabling does not count as a change, so there is no shake or
		// sound.
		oldMoneyText = Singleton<ProfileManager>.Instance.Money.ToString();
		InvokeRepeating("RefreshMoney", 0f, 0.5f);
	}

	void OnApplicationQuit() {
		isApplicationQuitting = true;
	}

	void Update() {

	}
}
