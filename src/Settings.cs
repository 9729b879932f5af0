/*
 * Holds three toggles saved with PlayerPrefsX. Init reads them, and each defaults to true when
 * unset. Each setter writes the new value straight through to storage.
 */
using UnityEngine;

public class Settings {

    private bool music;
    private bool sound;
    private bool notification;

    public bool MusicEnabled {
        get {
            return music;
        }

        set {
            music = value;
            // Only the music toggle also takes effect immediately, by switching SoundManager's
            // background music.
            SoundManager.Instance.BackgroundMusic = value;
            PlayerPrefsX.SetBool("musicEnabled", value);
        }
    }

    public bool SoundEnabled {
        get {
            return sound;
        }

        set {
            sound = value;
            PlayerPrefsX.SetBool("soundEnabled", value);
            
        }
    }

    public bool NotificationEnabled {
        get {
            return notification;
        }

        set {
            notification = value;
            PlayerPrefsX.SetBool("notificationEnabled", value);
        }
    }

    public void Init() {
        music = PlayerPrefsX.GetBool("musicEnabled", true);
        sound = PlayerPrefsX.GetBool("soundEnabled", true);
        notification = PlayerPrefsX.GetBool("notificationEnabled", true);
    }
}
