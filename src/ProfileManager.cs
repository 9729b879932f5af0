/*
 * Holds the player's money, hints and score and writes each change to the PlayerPrefsX keys
 * "money", "hint" and "score". Awake also loads Settings. A missing "money" key marks a first run.
 * In that case a one-shot sceneLoaded handler either asks for a Play Games login or, if already
 * authenticated, shows the welcome gift, which sets money to Constants.defaultMoney.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class ProfileManager : Singleton<ProfileManager> {
    private int score;
    private int money;
    private int hint;
    private bool welcomeMoneyAdded;
    private Settings setting;

    /// <summary>
    /// Kept in a field so the lambda can unsubscribe itself.
    /// </summary>
    private UnityAction<Scene, LoadSceneMode> loginRequestPopup; 

    private void Awake() {
        setting = new Settings();
        setting.Init();
        if (PlayerPrefsX.HasKey("money")) {
            money = PlayerPrefsX.GetInt("money");
        } else {

            loginRequestPopup = (Scene scene, LoadSceneMode loadSceneMode) => {
                if (!PlayGamesHelper.Authenticated) {
                    PlayGamesHelper.RequestForLogin();
                } else {
                    ShowWelcomeGiftPopup();
                }
                // Removing itself makes the handler run only on the first scene load.
                SceneManager.sceneLoaded -= loginRequestPopup;
            };

            SceneManager.sceneLoaded += loginRequestPopup;
        }

        if (PlayerPrefsX.HasKey("hint")) {
            hint = PlayerPrefsX.GetInt("hint");
        } else {
            // first time game start
            PlayerPrefsX.SetInt("hint", Constants.defaultHint);
            hint = Constants.defaultHint;
        }

        score = PlayerPrefsX.GetInt("score");
    }

    public void ShowWelcomeGiftPopup() {
        Popup.Alert(GameObject.Find("Canvas"), "Welcome Bonus!", "You got a welcome bonus of 1,000 bananas!",
        () => {
            // Zeroing first makes the total exactly defaultMoney, and the setter saves it.
            Money = 0;
            AddMoney(Constants.defaultMoney);
            // Kept only in memory, not saved.
            welcomeMoneyAdded = true;
        });
    }

    private void Start() {
    }
	
    public Settings Settings {
        get {
            return setting;
        }
    }

    public int Money {
        get {
            return money;
        }
        set {
            PlayerPrefsX.SetInt("money", value);
            money = value;
        }
    }

    public int Hint {
        get {
            return hint;
        }
    }

    public int Score {
        get {
            return score;
        }
        set {
            PlayerPrefsX.SetInt("score", value);
            score = value;
        }
    }

    public bool WelcomeMoneyAdded {
        get {
            return welcomeMoneyAdded;
        }
    }

    // ADDITIONALS
    public void AddMoney(int moneyToAdd) {
        money += moneyToAdd;
        PlayerPrefsX.SetInt("money", money);
    }

    public void DeductMoney(int moneyToDeduct) {
        money -= moneyToDeduct;
        PlayerPrefsX.SetInt("money", money);
    }

    public bool AddHint(int hintToAdd, int moneyToDeduct) {
        // Checks funds before changing anything: with money 60 and cost 50, hints rise, money
        // becomes 10 and it returns true; with money 40 nothing changes and it returns false.
        if(money >= moneyToDeduct) {
            hint += hintToAdd;
            PlayerPrefsX.SetInt("hint", hint);

            DeductMoney(moneyToDeduct);
            return true;
        }
        else {
            return false;
        }
    }

    public void DeductHint() {
        // Decrements first, then saves the new count.
        PlayerPrefsX.SetInt("hint", --hint);
    }

    public void AddScore(int scoreToAdd) {
        score += scoreToAdd;
        PlayerPrefsX.SetInt("score", score);
    }

    private void Update() {
    }
}
