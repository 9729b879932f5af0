/*
 * Shows the player's score and flags changes: while enabled it polls the ProfileManager score
 * every half second, and when the text differs from the last value seen it swaps the icon to a
 * special sprite and plays a shake-and-zoom animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreBoard : MonoBehaviour
{
    public Image scoreIcon;
    public Sprite specialSprite;
    public Text scoreText;

    private Sprite normalSprite;
    private string oldScoreText;

    bool isApplicationQuitting = false;

    void Start()
    {
        normalSprite = scoreIcon.sprite;
    }

    /// <summary>
    /// A change shows the special sprite for one tick, and the next tick with the same score
    /// restores the sprite captured in Start. Example: when the score goes from 10 to 12, one tick
    /// shows the special sprite and the next tick shows the normal one.
    /// </summary>
    public void RefreshScore()
    {
        scoreText.text = Singleton<ProfileManager>.Instance.Score.ToString();
        if (scoreText.text != oldScoreText)
        {
            scoreIcon.sprite = specialSprite;
            AnimationsHelper.ShakeNZoom(scoreIcon.gameObject);
            oldScoreText = scoreText.text;
        }
        else
        {
            scoreIcon.sprite = normalSprite;
        }
    }

    /// <summary>
    /// A last refresh runs on disable, except after OnApplicationQuit has run.
    /// </summary>
    void OnDisable()
    {
        if (!isApplicationQuitting)
        {
            RefreshScore();
        }

        CancelInvoke("RefreshScore");
    }

    /// <summary>
    /// Seeding oldScoreText with the current score keeps the first tick from flagging a change.
    /// </summary>
    void OnEnable()
    {
        oldScoreText = Singleton<ProfileManager>.Instance.Score.ToString();
        InvokeRepeating("RefreshScore", 0f, 0.5f);
    }

    void OnApplicationQuit()
    {
        isApplicationQuitting = true;
    }

    void Update()
    {

    }
}
