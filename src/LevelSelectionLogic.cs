/*
 * Builds a level-selection screen for one map from a serialized list of Level entries. Awake reads
 * each level's saved progress from GameData, decides which levels are unlocked and which one is
 * current, then styles each button, wires its click handler and shows a friend's picture where one
 * is stored for that level. The current level's list position is kept in currentLevelIndex so
 * ScrollReposition can later scroll back to it. Locked buttons open a purchase popup that can
 * unlock every level of the map for a fixed price.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

/// <summary>
/// Per-level scene references and state. The object references are set in the inspector, and the
/// progress fields are overwritten from GameData in Awake.
/// </summary>
[Serializable]
public class Level
{
    public GameObject page;
    public GameObject level;

    public bool overrideBackgrounds;
    public bool overrideHeight;
    public Image background1Image;
    public Image background2Image;
    public float backgroundHeight;
    public Sprite background1Sprite;
    public Sprite background2Sprite;

    public Button levelStatus;
    public Text levelText;
    /// <summary>
    /// Number shown on the button and used as the GameData and friend-lookup key. It is separate
    /// from the entry's position in levelList.
    /// </summary>
    public int levelIndex = 0;
    public Image stars;

    /// <summary>
    /// Awake never sets this on the first entry, so that entry's serialized value decides whether
    /// the chain of unlocks can start.
    /// </summary>
    public bool unlocked = false;
    public bool isFinished = false;
    public int starsCount = 0;
    public int score = 0;

    public bool expandLevelList = false;
}

/// <summary>
/// Button sprites for the current, unlocked and locked states, each with a pressed variant, plus
/// star images indexed by star count.
/// </summary>
[Serializable]
public class LevelSettings
{
    public Sprite levelCurrent;
    public Sprite levelCurrentPressed;

    public Sprite levelUnlocked;
    public Sprite levelUnlockedPressed;

    public Sprite levelLocked;
    public Sprite levelLockedPressed;

    /// <summary>
    /// Indexed directly by Level.starsCount, so with four entries only counts 0 to 3 have a sprite.
    /// </summary>
    public Sprite[] starSprites = new Sprite[4];
}

public class LevelSelectionLogic : MonoBehaviour
{
    public int mapIndex = 0;
    public ScrollRect scrollRect;
    /// <summary>
    /// List position, not levelIndex, of the level marked current in Awake. It stays 0 if no level
    /// qualifies.
    /// </summary>
    private int currentLevelIndex = 0;

    public List<Level> levelList = new List<Level>();
    public LevelSettings levelSettings = new LevelSettings();

    /// <summary>
    /// Work runs here rather than in Start so that buttons and scroll position are ready before the
    /// first frame.
    /// </summary>
    void Awake()
    {
        // All saved progress is loaded before the unlock pass, which reads isFinished for each
        // entry.
        foreach (Level level in levelList)
        {
            level.isFinished = GameData.GetIsFinished(mapIndex, level.levelIndex);
            level.starsCount = GameData.GetStarsCount(mapIndex, level.levelIndex);
            level.score = GameData.GetScore(mapIndex, level.levelIndex);
        }

        int lastPlayedLevel = GameData.GetLastPlayedLevel(mapIndex);
        bool isAllLevelsUnlocked = GameData.GetIsAllLevelsUnlocked(mapIndex);

        // For example, with three entries where the first is unlocked and finished: i=0 unlocks
        // entry 1 and is not current. At i=1, entry 1 is unlocked and entry 2 is still locked, so
        // entry 1 becomes current. At i=2, entry 2 stays locked.
        for (int i = 0; i < levelList.Count; i++)
        {
            bool currentLevel = false;
            bool isNextLevelAvailable = false;

            // True for every entry except the last, guarding the i + 1 accesses below.
            if ((i + 1) <= levelList.Count - 1)
            {
                isNextLevelAvailable = true;
            }

            levelList[i].levelText.text = levelList[i].levelIndex.ToString();

            if (levelList[i].isFinished || isAllLevelsUnlocked)
            {
                // Stars are shown only for finished levels, or for all levels once the map is
                // fully unlocked.
                levelList[i].stars.sprite = levelSettings.starSprites[levelList[i].starsCount];

                // The next entry is unlocked here, before its own iteration, so its button styling
                // and listener later in the loop see the new value.
                if (isNextLevelAvailable)
                {
                    levelList[i + 1].unlocked = true;
                }
            }

            if (levelList[i].unlocked)
            {
                // A level is current when it is the last unlocked one in the chain. With
                // everything unlocked, the last played level is used instead.
                if (isNextLevelAvailable && !levelList[i + 1].unlocked)
                {
                    currentLevel = true;
                    currentLevelIndex = i;
                } else if (isAllLevelsUnlocked && lastPlayedLevel == levelList[i].levelIndex)
                {
                    currentLevel = true;
                    currentLevelIndex = i;
                }
            }

            // The listener is chosen once, here, from the unlocked flag at this moment. A later
            // unlock does not change it until Awake runs again.
            AddListener(levelList[i].levelStatus, mapIndex, levelList[i].levelIndex, levelList[i].unlocked);

            if (levelList[i].overrideBackgrounds)
            {
                levelList[i].background1Image.sprite = levelList[i].background1Sprite;
                levelList[i].background2Image.sprite = levelList[i].background2Sprite;
            }

            if (levelList[i].overrideHeight)
            {
                // Both width and height of the two background images are set to backgroundHeight.
                Vector2 size = new Vector2(levelList[i].backgroundHeight, levelList[i].backgroundHeight);
                size.y = levelList[i].backgroundHeight;
                levelList[i].background1Image.rectTransform.sizeDelta = size;
                levelList[i].background2Image.rectTransform.sizeDelta = size;
            }

            if (currentLevel)
            {
                levelList[i].background1Image.enabled = false;
                levelList[i].background2Image.enabled = true;

                // Passes the list position i, which ScrollReposition expects.
                ScrollReposition(i);
            } else
            {
                levelList[i].background1Image.enabled = true;
                levelList[i].background2Image.enabled = false;
            }

            if (currentLevel)
            {
                levelList[i].levelStatus.image.sprite = levelSettings.levelCurrent;

                // Highlighted uses the normal sprite, and pressed and disabled share the pressed
                // sprite. The same pattern repeats for the other two states.
                SpriteState currentLevelSpriteState = new SpriteState();
                currentLevelSpriteState.highlightedSprite = levelSettings.levelCurrent;
                currentLevelSpriteState.pressedSprite = levelSettings.levelCurrentPressed;
                currentLevelSpriteState.disabledSprite = levelSettings.levelCurrentPressed;

                levelList[i].levelStatus.spriteState = currentLevelSpriteState;
            } else if (levelList[i].unlocked)
            {
                levelList[i].levelStatus.image.sprite = levelSettings.levelUnlocked;

                SpriteState currentLevelSpriteState = new SpriteState();
                currentLevelSpriteState.highlightedSprite = levelSettings.levelUnlocked;
                currentLevelSpriteState.pressedSprite = levelSettings.levelUnlockedPressed;
                currentLevelSpriteState.disabledSprite = levelSettings.levelUnlockedPressed;
                
                levelList[i].levelStatus.spriteState = currentLevelSpriteState;
            } else
            {
                levelList[i].levelStatus.image.sprite = levelSettings.levelLocked;
                
                SpriteState currentLevelSpriteState = new SpriteState();
                currentLevelSpriteState.highlightedSprite = levelSettings.levelLocked;
                currentLevelSpriteState.pressedSprite = levelSettings.levelLockedPressed;
                currentLevelSpriteState.disabledSprite = levelSettings.levelLockedPressed;
                
                levelList[i].levelStatus.spriteState = currentLevelSpriteState;
            }

            // Key format is map and level joined by an underscore, e.g. map 1 level 5 gives "1_5".
            string key = mapIndex + "_" + levelList[i].levelIndex;
            if (FBHelper.IsLoggedIn && FBHelper.TopFriendsByLevel[key] != null)
            {
                // Expects the button to have a child path fbFriend/image. Its parent is activated
                // so the picture becomes visible.
                GameObject pictureHolder = levelList[i].levelStatus.transform.Find("fbFriend/image").gameObject;
                pictureHolder.transform.parent.gameObject.SetActive(true);
                
                // The texture is assigned only when the lookup returns a non-null image.
                Texture2D image = FBHelper.ProfilePictures[FBHelper.TopFriendsByLevel[key]["fbId"].Value];

                if (image != null)
                {
                    pictureHolder.GetComponent<RawImage>().texture = image;
                }
            }
        }
    }
    
    void Start()
    {
    }

    /// <summary>
    /// Logs the Vector2 it receives, which matches the signature of ScrollRect.onValueChanged.
    /// </summary>
    public void ListenerMethod(Vector2 value)
    {
        Debug.Log("ListenerMethod: " + value);
    }

    public void BackButton()
    {
        SoundManager.Instance.PlayButtonClickSound();
        BackButtonManager.Instance.TriggerBackButton();
    }

    /// <summary>
    /// Scrolls to the level found current during Awake.
    /// </summary>
    public void ScrollReposition()
    {
        ScrollReposition(currentLevelIndex);
    }
    
    /// <summary>
    /// The argument is a position in levelList. The content keeps its x and moves its y so the page
    /// sits in view: a page at y -800 with height 400 gives content y 1200.
    /// </summary>
    public void ScrollReposition(int levelIndex)
    {
        RectTransform rt = levelList[levelIndex].page.GetComponent<RectTransform>();
        scrollRect.content.anchoredPosition = new Vector2(scrollRect.content.anchoredPosition.x, -rt.anchoredPosition.y + rt.rect.height);
    }

    /// <summary>
    /// The lambdas capture the mapIndex and levelIndex parameters, so each button keeps its own
    /// values.
    /// </summary>
    private void AddListener(Button b, int mapIndex, int levelIndex, bool unlocked)
    {
        if (unlocked)
        {
            b.onClick.AddListener(() => LevelManager.Instance.LoadLevel(mapIndex, levelIndex));
        }
        else
        {
            b.onClick.AddListener(() =>
            {
                // The first callback opens the shop. The second callback tries to buy the unlock.
                // The price is formatted with "n0", so 5000 shows with a group separator.
                Popup popup = Popup.ConfirmPurchase(
                    GameObject.Find("Canvas"), 
                    "Oops!", 
                    "<color=red>Level " + levelIndex + " is locked.</color>\n\n" +
                    "Do you want to unlock all levels using " + Constants.unlockAllLevelsPrice.ToString("n0") + " bananas ?",
                    () =>
                    {
                        LevelManager.Instance.ToggleShopPanel();
                    }, 
                    () =>
                    {                   
                        // Money is checked before deducting, so the balance never goes below the
                        // price threshold here.
                        if (ProfileManager.Instance.Money >= Constants.unlockAllLevelsPrice)
                        {
                            ProfileManager.Instance.DeductMoney(Constants.unlockAllLevelsPrice);
                            
                            // Only the all-levels flag is stored. Calling GoToMap(false) then
                            // leaves this screen, so the new state is applied the next time a
                            // level selection Awake reads it.
                            GameData.SetIsAllLevelsUnlocked(mapIndex);
                            
                            LevelManager.Instance.GoToMap(false);
                        }
                        else
                        {
                            // No money is taken on this path.
                            Popup outOfCoinsAlert = Popup.Alert(GameObject.Find("Canvas"), "Oops!", "You don't have enough banana!!!");
                            outOfCoinsAlert.SetPopupHeight(150);
                        }
                    }, null
                );
                
                // Called right after the popup is created, with the same map and level.
                LevelManager.Instance.InjectFriendProgress(popup, mapIndex, levelIndex);
            });
        }
    }

    void Update()
    {

    }

    /// <summary>
    /// Only appends to the list. A level added after Awake gets no progress, styling or listener.
    /// </summary>
    public void AddLevel(Level level)
    {
        levelList.Add(level);
    }
}
