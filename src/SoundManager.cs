using UnityEngine;

/// <summary>
/// Plays the looping background music and the one-shot effects. Clips are loaded from
/// Resources/Sounds by Init; until then nothing plays. Effects follow the sound setting.
/// </summary>
public class SoundManager : Singleton<SoundManager> {
    private AudioSource music;
    private AudioSource effects;
    private bool backgroundMusic;
    private AudioClip buttonClick, correctAction, wrongAction, money, gameOverHappy, gameOverSad, timerAlert1, timerAlert2;

    private void Awake() {
        music = gameObject.AddComponent<AudioSource>();
        music.loop = true;
        effects = gameObject.AddComponent<AudioSource>();
    }

    /// <summary>
    /// Called once the assets are preloaded; starts the music if the setting is on.
    /// </summary>
    public void Init() {
        music.clip = Load("BackgroundMusic");
        buttonClick = Load("ButtonClick");
        correctAction = Load("CorrectAction");
        wrongAction = Load("WrongAction");
        money = Load("Money");
        gameOverHappy = Load("GameOverHappy");
        gameOverSad = Load("GameOverSad");
        timerAlert1 = Load("TimerAlert1");
        timerAlert2 = Load("TimerAlert2");
        BackgroundMusic = ProfileManager.Instance.Settings.MusicEnabled;
    }

    public bool BackgroundMusic {
        get {
            return backgroundMusic;
        }
        set {
            backgroundMusic = value;
            if (value && music.clip != null) {
                music.Play();
            } else {
                music.Stop();
            }
        }
    }

    public void PlayButtonClickSound() {
        Play(buttonClick);
    }

    public void PlayCorrectActionSound() {
        Play(correctAction);
    }

    public void PlayWrongActionSound() {
        Play(wrongAction);
    }

    public void PlayMoneySound() {
        Play(money);
    }

    public void PlayGameOverHappySound() {
        Play(gameOverHappy);
    }

    public void PlayGameOverSadSound() {
        Play(gameOverSad);
    }

    /// <summary>
    /// Level 1 is the first warning, 2 the last.
    /// </summary>
    public void PlayTimerAlertSound(int level) {
        Play(level == 1 ? timerAlert1 : timerAlert2);
    }

    private void Play(AudioClip clip) {
        if (clip != null && ProfileManager.Instance.Settings.SoundEnabled) {
            effects.PlayOneShot(clip);
        }
    }

    private static AudioClip Load(string name) {
        return Resources.Load("Sounds/" + name, typeof(AudioClip)) as AudioClip;
    }
}
