using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

/// <summary>
/// What the device back key does. Entries are pages (where back leads: a scene, or an action) and,
/// above the newest page, the open popups and panels. Back runs the newest entry.
/// </summary>
public class BackButtonManager : Singleton<BackButtonManager> {

    private class Entry {
        public string name;
        public UnityAction action;
        public UnityAction onToggle;
        public bool isPage;
        public bool warning;
    }

    private readonly List<Entry> entries = new List<Entry>();

    private void Awake() {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void Update() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            TriggerBackButton();
        }
    }

    /// <summary>
    /// newPage: back from the new page runs action, or loads the scene called name when action is
    /// null; the popups and panels registered so far are dropped. Otherwise the entry is a popup
    /// or panel whose action closes it (and deregisters it).
    /// </summary>
    public void RegisterForBackButton(bool newPage, string name, UnityAction action) {
        Register(new Entry { name = name, action = action, isPage = newPage });
    }

    /// <summary>
    /// Back first asks whether to leave, running onToggle when the question opens and again when
    /// it is dismissed; leaving runs onLeave.
    /// </summary>
    public void RegisterForBackButtonWithWarning(bool newPage, string name, UnityAction onLeave, UnityAction onToggle) {
        Register(new Entry { name = name, action = onLeave, onToggle = onToggle, isPage = newPage, warning = true });
    }

    public void DeregisterForBackButton(string name) {
        entries.RemoveAll(e => e.name == name);
    }

    public void TriggerBackButton() {
        if (entries.Count == 0) {
            return;
        }
        Entry entry = entries[entries.Count - 1];
        if (!entry.isPage) {
            Run(entry.action);
        } else if (entry.warning) {
            Popup.Confirm(GameObject.Find("Canvas"), "Leave the level?", "Your progress in this level will be lost.",
                () => {
                    entries.Remove(entry);
                    Run(entry.action);
                },
                () => Run(entry.onToggle));
            Run(entry.onToggle);
        } else {
            entries.Remove(entry);
            if (entry.action != null) {
                entry.action();
            } else {
                SceneManager.LoadScene(entry.name);
            }
        }
    }

    private void Register(Entry entry) {
        if (entry.isPage) {
            entries.RemoveAll(e => !e.isPage);
        }
        entries.RemoveAll(e => e.name == entry.name);
        entries.Add(entry);
    }

    /// <summary>
    /// The old scene's popups and panels are gone; a page that led to this scene is done.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode) {
        entries.RemoveAll(e => !e.isPage);
        if (entries.Count > 0 && entries[entries.Count - 1].name == scene.name) {
            entries.RemoveAt(entries.Count - 1);
        }
    }

    private static void Run(UnityAction action) {
        if (action != null) {
            action();
        }
    }
}
