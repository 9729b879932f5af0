/*
 * Builds modal popups from prefabs loaded through Resources and attaches them under a parent the
 * caller passes in. Each public factory loads its prefab, CreateBasicPopup instantiates it and
 * sets the title, and then one of two shared helpers wires the buttons: general popups get OK and
 * an optional Cancel, and game-over popups get Back, Retry, Next and a score board. Each closing
 * handler plays the click sound, deregisters the popup from BackButtonManager under its GameObject
 * name and destroys it, and the matching handler is also registered as the back-key action.
 * Instance methods let callers restyle the title or body text, resize the body, or reparent extra
 * objects into the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class Popup : MonoBehaviour
{
    /// <summary>
    /// Selects which part of the popup a styling or reparenting call targets; the text setters act
    /// only on Title and Body, and Root has an effect only in AddGameObject.
    /// </summary>
    public enum Element
    {
        Root,
        Title,
        Body
    }

    /// <summary>
    /// Child that holds the visible frame; SetPopupHeight resizes it, and named children such as
    /// Retry, Next, Back, Theme, OpenShop and the score and money panels are looked up under it.
    /// Its parent, not the frame itself, is the Root target in AddGameObject.
    /// </summary>
    public Transform popupTransform;
    public Text title;
    public Text body;
    public Button ok;
    public Button cancel;
    /// <summary>
    /// Only Prompt reads this field; its end-of-edit event carries the typed text.
    /// </summary>
    public InputField input;

    /// <summary>
    /// Destroys the whole popup object; every closing handler calls this, either before or after
    /// the caller's callback.
    /// </summary>
    public void Destroy()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Changes the font size of the title or body; Root, or a text field left unassigned, makes the
    /// call do nothing. SetTextAnchor and SetLineSpacing use the same lookup.
    /// </summary>
    public void SetFontSize(Element elem, int size)
    {
        Text itemToAlterTextOn = null;

        if (elem == Element.Title)
        {
            itemToAlterTextOn = title;
        }
        else if (elem == Element.Body)
        {
            itemToAlterTextOn = body;
        }

        if (itemToAlterTextOn != null)
        {
            itemToAlterTextOn.fontSize = size;
        }
    }

    public void SetTextAnchor(Element elem, TextAnchor anchor)
    {
        Text itemToAlterTextOn = null;

        if (elem == Element.Title)
        {
            itemToAlterTextOn = title;
        }
        else if (elem == Element.Body)
        {
            itemToAlterTextOn = body;
        }

        if (itemToAlterTextOn != null)
        {
            itemToAlterTextOn.alignment = anchor;
        }
    }

    public void SetLineSpacing(Element elem, float lineSpace)
    {
        Text itemToAlterTextOn = null;

        if (elem == Element.Title)
        {
            itemToAlterTextOn = title;
        }
        else if (elem == Element.Body)
        {
            itemToAlterTextOn = body;
        }

        if (itemToAlterTextOn != null)
        {
            itemToAlterTextOn.lineSpacing = lineSpace;
        }
    }

    /// <summary>
    /// Sets the body text area to the requested height and grows or shrinks the frame by the same
    /// amount. The difference is taken from the body's current rendered height and added to both
    /// sizeDeltas, which changes the height by that difference whether or not the anchors stretch.
    /// Example: body 200 high and height 300 give a difference of 100, so a frame sizeDelta.y of
    /// 400 becomes 500 and a body sizeDelta.y of 200 becomes 300; a smaller height gives a negative
    /// difference.
    /// </summary>
    public void SetPopupHeight(float height)
    {
        RectTransform textRectTransform = body.GetComponent<RectTransform>();
        float fHeightDiff = height - textRectTransform.rect.height;

        RectTransform popupRectTransform = popupTransform.GetComponent<RectTransform>();
        popupRectTransform.sizeDelta = new Vector2(popupRectTransform.sizeDelta.x, popupRectTransform.sizeDelta.y + fHeightDiff);

        textRectTransform.sizeDelta = new Vector2(textRectTransform.sizeDelta.x, textRectTransform.sizeDelta.y + fHeightDiff);
    }

    /// <summary>
    /// Reparents the object under the popup's container, the title or the body. Passing false keeps
    /// the object's local position, rotation and scale relative to the new parent instead of its
    /// world placement.
    /// </summary>
    public void AddGameObject(Element elem, GameObject go)
    {
        Transform itemToAddGameObjectUnder = null;

        if (elem == Element.Root)
        {
            itemToAddGameObjectUnder = popupTransform.parent;
        }
        else if (elem == Element.Title)
        {
            itemToAddGameObjectUnder = title.transform;
        }
        else if (elem == Element.Body)
        {
            itemToAddGameObjectUnder = body.transform;
        }

        if (itemToAddGameObjectUnder != null)
        {
            go.transform.SetParent(itemToAddGameObjectUnder, false);
        }
    }

    /// <summary>
    /// Instantiates the prefab, reads its Popup component and parents it under parent, keeping the
    /// local layout. The title is written only when the prefab has a title text; the game-over
    /// factories pass no title, so it becomes an empty string.
    /// </summary>
    static Popup CreateBasicPopup(GameObject popupPrefab, GameObject parent, string title = "")
    {
        Popup popup = Instantiate(popupPrefab).GetComponent<Popup>();
        popup.transform.SetParent(parent.transform, false);

        if (popup.title != null)
        {
            popup.title.text = title;
        }

        return popup;
    }

    /// <summary>
    /// Fills in the body and wires OK and Cancel. A null body keeps the prefab's own text, and
    /// Prompt relies on this. Both handlers destroy the popup before they run the caller's
    /// callback.
    /// </summary>
    static void CommonGeneralPopupTasks(Popup popup, string body, UnityAction okButton, UnityAction cancelButton)
    {
        if (body != null && popup.body != null)
        {
            popup.body.text = body;
        }

        UnityAction okAction = () =>
        {
            Singleton<SoundManager>.Instance.PlayButtonClickSound();
            Singleton<BackButtonManager>.Instance.DeregisterForBackButton(popup.gameObject.name);
            popup.Destroy();

            if (okButton != null)
            {
                okButton();
            }
        };

        UnityAction cancelAction = () =>
        {
            Singleton<SoundManager>.Instance.PlayButtonClickSound();
            Singleton<BackButtonManager>.Instance.DeregisterForBackButton(popup.gameObject.name);
            popup.Destroy();

            if (cancelButton != null)
            {
                cancelButton();
            }
        };

        popup.ok.onClick.AddListener(okAction);

        // With a Cancel button the back key acts as Cancel; popups without one, such as Alert, map
        // the back key to OK so it still closes them.
        if (popup.cancel != null)
        {
            popup.cancel.onClick.AddListener(cancelAction);

            Singleton<BackButtonManager>.Instance.RegisterForBackButton(false, popup.gameObject.name, cancelAction);
        }
        else
        {
            Singleton<BackButtonManager>.Instance.RegisterForBackButton(false, popup.gameObject.name, okAction);
        }
    }

    /// <summary>
    /// Wires the three game-over buttons, found by name under popupTransform. Retry and Next run
    /// their callback before they destroy the popup, and a null callback leaves that button visible
    /// but not interactable. Back is always wired and registered for the back key, and a score
    /// board is added under ScoreBoardPanel.
    /// </summary>
    static void CommonGameOverPopupTasks(Popup popup, string body, UnityAction backButton, UnityAction retryButton, UnityAction nextButton)
    {
        popup.body.text = body;

        Button retryButtonComponent = popup.popupTransform.Find("Retry").GetComponent<Button>();
        if (retryButton != null)
        {
            retryButtonComponent.onClick.AddListener(() =>
            {
                Singleton<SoundManager>.Instance.PlayButtonClickSound();
                Singleton<BackButtonManager>.Instance.DeregisterForBackButton(popup.gameObject.name);
                retryButton();
                popup.Destroy();
            });
        }
        else
        {
            retryButtonComponent.interactable = false;
        }

        Button nextButtonComponent = popup.popupTransform.Find("Next").GetComponent<Button>();
        if (nextButton != null)
        {
            nextButtonComponent.onClick.AddListener(() =>
            {
                Singleton<SoundManager>.Instance.PlayButtonClickSound();
                Singleton<BackButtonManager>.Instance.DeregisterForBackButton(popup.gameObject.name);
                nextButton();
                popup.Destroy();
            });
        }
        else
        {
            nextButtonComponent.interactable = false;
        }

        SetScoreBoard(popup, "ScoreBoardPanel");

        UnityAction backAction = () =>
        {
            Singleton<SoundManager>.Instance.PlayButtonClickSound();
            Singleton<BackButtonManager>.Instance.DeregisterForBackButton(popup.gameObject.name);
            if (backButton != null)
            {
                backButton();
            }

            popup.Destroy();
        };

        Button backButtonComponent = popup.popupTransform.Find("Back").GetComponent<Button>();
        backButtonComponent.onClick.AddListener(backAction);

        Singleton<BackButtonManager>.Instance.RegisterForBackButton(false, popup.gameObject.name, backAction);
    }

    /// <summary>
    /// Loads the shared score board prefab and places a new copy under the named child of
    /// popupTransform; SetMoneyBag does the same with the money bag prefab.
    /// </summary>
    static void SetScoreBoard(Popup popup, string container)
    {
        GameObject scoreBoardPrefab = (GameObject)Resources.Load("Prefabs/Common/ScoreBoard", typeof(GameObject));
        GameObject scoreBoardGameObject = Instantiate(scoreBoardPrefab);
        scoreBoardGameObject.transform.SetParent(popup.popupTransform.Find(container).transform, false);
    }

    static void SetMoneyBag(Popup popup, string container)
    {
        GameObject moneyBagPrefab = (GameObject)Resources.Load("Prefabs/Common/MoneyBag", typeof(GameObject));
        GameObject moneyBagGameObject = Instantiate(moneyBagPrefab);
        moneyBagGameObject.transform.SetParent(popup.popupTransform.Find(container).transform, false);
    }

    /// <summary>
    /// Shows a popup with a text field. inputAction receives the text each time editing ends,
    /// separately from OK, and the body is passed as null so the prefab's body text stays.
    /// </summary>
    public static Popup Prompt(GameObject parent, string title, UnityAction<string> inputAction, UnityAction okButton, UnityAction cancelButton = null)
    {
        GameObject popupPrefab = (GameObject)Resources.Load("Prefabs/Common/Popups/PromptPopup", typeof(GameObject));
        Popup popup = CreateBasicPopup(popupPrefab, parent, title);
        popup.input.onEndEdit.AddListener((string input) =>
        {
            Singleton<SoundManager>.Instance.PlayButtonClickSound();
            inputAction(input);
        });

        CommonGeneralPopupTasks(popup, null, okButton, cancelButton);

        return popup;
    }

    public static Popup Confirm(GameObject parent, string title, string body, UnityAction okButton, UnityAction cancelButton = null)
    {
        GameObject popupPrefab = (GameObject)Resources.Load("Prefabs/Common/Popups/ConfirmPopup", typeof(GameObject));
        Popup popup = CreateBasicPopup(popupPrefab, parent, title);
        CommonGeneralPopupTasks(popup, body, okButton, cancelButton);

        return popup;
    }

    public static Popup Alert(GameObject parent, string title, string body, UnityAction okButton = null)
    {
        GameObject popupPrefab = (GameObject)Resources.Load("Prefabs/Common/Popups/AlertPopup", typeof(GameObject));
        Popup popup = CreateBasicPopup(popupPrefab, parent, title);
        // An absent OK callback is replaced with an empty action; the OK click still plays the
        // sound, deregisters and closes the popup.
        CommonGeneralPopupTasks(popup, body, okButton ?? (() => { }), null);

        return popup;
    }

    public static Popup Target(GameObject parent, string title, string theme, string body, UnityAction okButton, UnityAction cancelButton = null)
    {
        GameObject popupPrefab = (GameObject)Resources.Load("Prefabs/Common/Popups/TargetPopup", typeof(GameObject));
        Popup popup = CreateBasicPopup(popupPrefab, parent, title);
        // Theme is a child text found only in this prefab, and it is filled before the shared
        // button wiring.
        Text themeText = popup.popupTransform.Find("Theme").GetComponent<Text>();
        if (themeText != null)
        {
            themeText.text = theme;
        }

        CommonGeneralPopupTasks(popup, body, okButton, cancelButton);

        return popup;
    }

    public static Popup ConfirmPurchase(GameObject parent, string title, string body, UnityAction shopPanelButton, UnityAction okButton, UnityAction cancelButton = null)
    {
        GameObject popupPrefab = (GameObject)Resources.Load("Prefabs/Common/Popups/ConfirmPurchasePopup", typeof(GameObject));
        Popup popup = CreateBasicPopup(popupPrefab, parent, title);

        // OpenShop only plays the sound and calls shopPanelButton; it leaves the popup open and
        // its back-key registration in place.
        Button shopPanelButtonComponent = popup.popupTransform.Find("OpenShop").GetComponent<Button>();
        shopPanelButtonComponent.onClick.AddListener(() =>
        {
            Singleton<SoundManager>.Instance.PlayButtonClickSound();
            shopPanelButton();
        });

        CommonGeneralPopupTasks(popup, body, okButton, cancelButton);
        // The money bag goes under the MoneyBagPanel child after the buttons are wired.
        SetMoneyBag(popup, "MoneyBagPanel");

        return popup;
    }

    /// <summary>
    /// The three game-over factories differ only in the prefab they load, and none of them sets a
    /// title.
    /// </summary>
    public static Popup SadGameOver(GameObject parent, string body, UnityAction backButton, UnityAction retryButton = null, UnityAction nextButton = null)
    {
        GameObject popupPrefab = (GameObject)Resources.Load("Prefabs/Common/Popups/SadGameOverPopup", typeof(GameObject));
        Popup popup = CreateBasicPopup(popupPrefab, parent);
        CommonGameOverPopupTasks(popup, body, backButton, retryButton, nextButton);

        return popup;
    }

    public static Popup NormalGameOver(GameObject parent, string body, UnityAction backButton, UnityAction retryButton = null, UnityAction nextButton = null)
    {
        GameObject popupPrefab = (GameObject)Resources.Load("Prefabs/Common/Popups/NormalGameOverPopup", typeof(GameObject));
        Popup popup = CreateBasicPopup(popupPrefab, parent);
        CommonGameOverPopupTasks(popup, body, backButton, retryButton, nextButton);

        return popup;
    }

    public static Popup AllStarGameOver(GameObject parent, string body, UnityAction backButton, UnityAction retryButton = null, UnityAction nextButton = null)
    {
        GameObject popupPrefab = (GameObject)Resources.Load("Prefabs/Common/Popups/AllStarGameOverPopup", typeof(GameObject));
        Popup popup = CreateBasicPopup(popupPrefab, parent);
        CommonGameOverPopupTasks(popup, body, backButton, retryButton, nextButton);

        return popup;
    }
}
