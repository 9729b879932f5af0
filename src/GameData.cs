/*
 * Stores per-map and per-level progress in PlayerPrefsX under keys built from the map and level
 * indexes, and mirrors that progress to Firebase Storage as one binary file per social user. Save
 * is the single entry point after a level, and most of its setters only ever raise a stored value,
 * so replaying a level never lowers the best score, stars or furthest level reached. SaveToCloud
 * packs every stored level plus the profile money into a SaveGameData, writes it under
 * persistentDataPath and uploads it. LoadFromCloud downloads into a second file, keeps whichever
 * copy has the later timestamp, and replays a newer cloud copy through SaveGameData.RestoreData,
 * which goes back through Save.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Firebase.Storage;
using System.Threading.Tasks;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using UnityEngine.Events;

public static class GameData
{
    /// <summary>
    /// Built once, when the class is first touched; every cloud path below is a child of this
    /// reference.
    /// </summary>
    static StorageReference storageRef = FirebaseStorage.DefaultInstance.GetReferenceFromUrl(Constants.firebaseStorageUrl);

    /// <summary>
    /// Key builders join the indexes with underscores, so map 2, level 7 gives score_2_7; every
    /// getter and setter reads and writes through these, so both sides always agree on the key.
    /// </summary>
    static string GetIsAllLevelsUnlockedKey(int mapIndex)
    {
        return "isAllLevelsUnlocked_" + mapIndex;
    }

    static string GetMaxPlayedMapIndexKey()
    {
        return "maxPlayedMapIndex";
    }

    static string GetMaxPlayedLevelKey(int mapIndex)
    {
        return "maxPlayedLevel_" + mapIndex;
    }

    static string GetLastPlayedMapIndexKey()
    {
        return "lastPlayedMapIndex";
    }

    static string GetLastPlayedLevelKey(int mapIndex)
    {
        return "lastPlayedLevel_" + mapIndex;
    }

    static string GetIsFinishedKey(int mapIndex, int levelIndex)
    {
        return "isFinished_" + mapIndex + "_" + levelIndex;
    }

    static string GetStarsCountKey(int mapIndex, int levelIndex)
    {
        return "starsCount_" + mapIndex + "_" + levelIndex;
    }

    static string GetScoreKey(int mapIndex, int levelIndex)
    {
        return "score_" + mapIndex + "_" + levelIndex;
    }

    public static int GetMaxPlayedMapIndex()
    {
        string maxPlayedMapIndexKey = GetMaxPlayedMapIndexKey();
        return PlayerPrefsX.GetInt(maxPlayedMapIndexKey);
    }

    /// <summary>
    /// Only raises the stored value: saving map 1 after map 3 leaves 3. SaveToCloud uses this value
    /// as the upper bound of its map loop.
    /// </summary>
    public static void SetMaxPlayedMapIndex(int mapIndex)
    {
        string maxPlayedMapIndexKey = GetMaxPlayedMapIndexKey();

        if (GetMaxPlayedMapIndex() < mapIndex)
        {
            PlayerPrefsX.SetInt(maxPlayedMapIndexKey, mapIndex);
        }
    }

    public static int GetMaxPlayedLevel(int mapIndex)
    {
        string maxPlayedLevelKey = GetMaxPlayedLevelKey(mapIndex);
        return PlayerPrefsX.GetInt(maxPlayedLevelKey);
    }

    /// <summary>
    /// Same raise-only rule per map, so the value is the highest level index ever saved on that
    /// map, and SaveToCloud loops up to it.
    /// </summary>
    public static void SetMaxPlayedLevel(int mapIndex, int levelIndex)
    {
        string maxPlayedLevelKey = GetMaxPlayedLevelKey(mapIndex);

        if (GetMaxPlayedLevel(mapIndex) < levelIndex)
        {
            PlayerPrefsX.SetInt(maxPlayedLevelKey, levelIndex);
        }
    }

    public static int GetLastPlayedMapIndex()
    {
        string lastPlayedMapIndexKey = GetLastPlayedMapIndexKey();
        return PlayerPrefsX.GetInt(lastPlayedMapIndexKey);
    }

    /// <summary>
    /// Unlike the max values, the last played map and level are overwritten on every call.
    /// </summary>
    public static void SetLastPlayedMapIndex(int mapIndex)
    {
        string lastPlayedMapIndexKey = GetLastPlayedMapIndexKey();
        PlayerPrefsX.SetInt(lastPlayedMapIndexKey, mapIndex);
    }

    public static int GetLastPlayedLevel(int mapIndex)
    {
        string lastPlayedLevelKey = GetLastPlayedLevelKey(mapIndex);
        return PlayerPrefsX.GetInt(lastPlayedLevelKey);
    }

    public static void SetLastPlayedLevel(int mapIndex, int levelIndex)
    {
        string lastPlayedLevelKey = GetLastPlayedLevelKey(mapIndex);
        PlayerPrefsX.SetInt(lastPlayedLevelKey, levelIndex);
    }

    public static bool GetIsFinished(int mapIndex, int levelIndex)
    {
        string isFinishedKey = GetIsFinishedKey(mapIndex, levelIndex);
        return PlayerPrefsX.GetBool(isFinishedKey);
    }

    /// <summary>
    /// Only ever sets the flag to true, and only for a run with at least one star. A zero-star run
    /// leaves an unfinished level unfinished, and nothing here clears a finished level again.
    /// </summary>
    public static void SetIsFinished(int mapIndex, int levelIndex, int starsCount)
    {
        string isFinishedKey = GetIsFinishedKey(mapIndex, levelIndex);

        if (!GetIsFinished(mapIndex, levelIndex) && starsCount > 0)
        {
            PlayerPrefsX.SetBool(isFinishedKey, true);
        }
    }

    public static bool GetIsAllLevelsUnlocked(int mapIndex)
    {
        string isAllLevelsUnlockedKey = GetIsAllLevelsUnlockedKey(mapIndex);
        return PlayerPrefsX.GetBool(isAllLevelsUnlockedKey);
    }

    /// <summary>
    /// Writes true only when the key is absent, and no code here writes false, so a map stays
    /// unlocked once set.
    /// </summary>
    public static void SetIsAllLevelsUnlocked(int mapIndex)
    {
        string isAllLevelsUnlockedKey = GetIsAllLevelsUnlockedKey(mapIndex);

        if (!PlayerPrefsX.HasKey(isAllLevelsUnlockedKey))
        {
            PlayerPrefsX.SetBool(isAllLevelsUnlockedKey, true);
        }
    }

    public static int GetStarsCount(int mapIndex, int levelIndex)
    {
        string starsCountKey = GetStarsCountKey(mapIndex, levelIndex);
        return PlayerPrefsX.GetInt(starsCountKey);
    }

    /// <summary>
    /// Raise-only: a 1-star replay after a 3-star run keeps 3.
    /// </summary>
    public static void SetStarsCount(int mapIndex, int levelIndex, int starsCount)
    {
        string starsCountKey = GetStarsCountKey(mapIndex, levelIndex);

        if (GetStarsCount(mapIndex, levelIndex) < starsCount)
        {
            PlayerPrefsX.SetInt(starsCountKey, starsCount);
        }
    }

    public static int GetScore(int mapIndex, int levelIndex)
    {
        string scoreKey = GetScoreKey(mapIndex, levelIndex);
        return PlayerPrefsX.GetInt(scoreKey);
    }

    /// <summary>
    /// Raise-only: a best score of 500 is kept when a later run scores 300.
    /// </summary>
    public static void SetScore(int mapIndex, int levelIndex, int score)
    {
        string scoreKey = GetScoreKey(mapIndex, levelIndex);

        if (GetScore(mapIndex, levelIndex) < score)
        {
            PlayerPrefsX.SetInt(scoreKey, score);
        }
    }

    /// <summary>
    /// Bundles the per-level setters. The raise-only ones protect the best results, while the
    /// last-played pair always moves to this map and level. RestoreData also calls this for each
    /// cloud entry.
    /// </summary>
    public static void Save(int mapIndex, int levelIndex, int starsCount, int score)
    {
        SetScore(mapIndex, levelIndex, score);
        SetMaxPlayedMapIndex(mapIndex);
        SetMaxPlayedLevel(mapIndex, levelIndex);
        SetLastPlayedMapIndex(mapIndex);
        SetLastPlayedLevel(mapIndex, levelIndex);
        SetIsFinished(mapIndex, levelIndex, starsCount);
        SetStarsCount(mapIndex, levelIndex, starsCount);
    }

    /// <summary>
    /// The upload finishes asynchronously. The method returns at once, and the loader stays up
    /// until the continuation hides it.
    /// </summary>
    public static void SaveToCloud(bool showPopup = false)
    {
        Utility.SendAnalytics("SaveToCloud");

        Singleton<LoaderManager>.Instance.DisableLoader();
        Singleton<LoaderManager>.Instance.EnableLoader(GameObject.Find("Canvas"), LoaderManager.LoaderType.SimpleLoader);

        SaveGameData saveGameData = new SaveGameData();

        // Walks maps 1..max played map and levels 1..max played level of each. For example, a max
        // map of 2 with max levels 5 and 3 adds 8 LevelData entries, including levels that were
        // never finished.
        for (int m = 1; m <= GetMaxPlayedMapIndex(); ++m)
        {
            if (GetIsAllLevelsUnlocked(m))
            {
                saveGameData.AddAllLevelsUnlockedMap(m);
            }

            for (int l = 1; l <= GetMaxPlayedLevel(m); ++l)
            {
                saveGameData.AddLevelData(m, l, GetStarsCount(m, l), GetScore(m, l));
            }
        }

        // Money is copied from the profile at this moment, not from PlayerPrefsX.
        saveGameData.SetMoney(Singleton<ProfileManager>.Instance.Money);

        // File.Create overwrites any earlier local save. LoadFromCloud reads this same file as the
        // local copy it compares against, so the file doubles as the local snapshot.
        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = File.Create(Application.persistentDataPath + "/savedGames.gd");
        bf.Serialize(file, saveGameData);
        file.Close();

        // One object per social user id. LoadFromCloud downloads from the same path.
        StorageReference currentFileReference = storageRef.Child("SaveFile/" + PlayGamesHelper.GetSocialUserId() + "/savedGames.gd");

        // The continuation is scheduled on the caller's synchronization context, so the loader,
        // GameObject.Find and the popup run on the calling thread rather than the task's.
        currentFileReference.PutFileAsync("file://" + Application.persistentDataPath + "/savedGames.gd").ContinueWith((Task<StorageMetadata> task) =>
        {
            bool success = true;

            // A failed or cancelled upload is only logged and reported through the popup; the
            // local file written above stays in place.
            if (task.IsFaulted || task.IsCanceled)
            {
                SELVILINDebug.Log("From Save Data: " + task.Exception);
                success = false;
            }
            else
            {
                // Metadata contains file metadata such as size, content-type, and download URL.
                StorageMetadata metadata = task.Result;
                string download_url = metadata.DownloadUrl.ToString();
                SELVILINDebug.Log("Finished uploading...");
                SELVILINDebug.Log("download url = " + download_url);
            }

            // Hidden on both outcomes, so a failed upload doesn't leave the loader on screen.
            Singleton<LoaderManager>.Instance.DisableLoader();

            if (showPopup)
            {
                Popup popup = Popup.Alert(GameObject.Find("Canvas"), success ? "Great!!!" : "Oops!!!", success ? "Saved to cloud successfully..." : "Something went wrong. Try again later...");
                popup.SetPopupHeight(100f);
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>
    /// The callback, if given, receives whether the download succeeded. It is true even when the
    /// local copy wins and nothing is restored.
    /// </summary>
    public static void LoadFromCloud(bool showPopup = false, UnityAction<bool> callback = null)
    {
        Utility.SendAnalytics("LoadFromCloud");

        Singleton<LoaderManager>.Instance.DisableLoader();
        Singleton<LoaderManager>.Instance.EnableLoader(GameObject.Find("Canvas"), LoaderManager.LoaderType.SimpleLoader);

        // Same object path that SaveToCloud uploads to.
        StorageReference localFileReference = storageRef.Child("SaveFile/" + PlayGamesHelper.GetSocialUserId() + "/savedGames.gd");

        // Downloads into savedGamesNew.gd, so the local savedGames.gd survives until the
        // timestamps have been compared.
        localFileReference.GetFileAsync("file://" + Application.persistentDataPath + "/savedGamesNew.gd").ContinueWith(task =>
        {
            bool success = true;

            if (task.IsFaulted || task.IsCanceled)
            {
                SELVILINDebug.Log("From Load Data: " + task.Exception);
                success = false;
            }
            else
            {
                SELVILINDebug.Log("File downloaded.");

                bool restoreCloudCopy = true;

                BinaryFormatter bf = new BinaryFormatter();
                // Set before either Deserialize call, so the downloaded file and the local file
                // both pass the same type allow list.
                bf.Binder = new SaveGameDataBinder();
                FileStream file = File.Open(Application.persistentDataPath + "/savedGamesNew.gd", FileMode.Open);
                SaveGameData saveGameData = (SaveGameData)bf.Deserialize(file);
                file.Close();

                // With no local file, the comparison is skipped and the cloud copy is always
                // restored.
                if (File.Exists(Application.persistentDataPath + "/savedGames.gd"))
                {
                    file = File.Open(Application.persistentDataPath + "/savedGames.gd", FileMode.Open);
                    SaveGameData localSaveGameData = (SaveGameData)bf.Deserialize(file);
                    file.Close();

                    // Ties keep the local data: the cloud copy wins only when its timestamp is
                    // strictly later.
                    if (saveGameData.Timestamp.CompareTo(localSaveGameData.Timestamp) <= 0)
                    {
                        restoreCloudCopy = false;
                    }
                    else
                    {
                        // The newer cloud file replaces the local one, so later comparisons
                        // measure against it.
                        File.Delete(Application.persistentDataPath + "/savedGames.gd");
                        File.Move(Application.persistentDataPath + "/savedGamesNew.gd", Application.persistentDataPath + "/savedGames.gd");
                    }
                }

                // RestoreData writes through GameData.Save's raise-only rules, so even a restore
                // never lowers local best scores or stars.
                if (restoreCloudCopy)
                {
                    saveGameData.RestoreData();
                    Singleton<LoaderManager>.Instance.DisableLoader();
                }
            }

            Singleton<LoaderManager>.Instance.DisableLoader();

            if (showPopup)
            {
                Popup popup = Popup.Alert(GameObject.Find("Canvas"), success ? "Great!!!" : "Oops!!!", success ? "Restored from cloud successfully..." : "Something went wrong. Try again later...");
                popup.SetPopupHeight(100f);
            }

            // Runs after the popup, on both success and failure.
            if (callback != null)
            {
                callback(success);
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }
}

// Restricts save file deserialization to the types a save file is made of.
class SaveGameDataBinder : SerializationBinder
{
    /// <summary>
    /// Allows only the types a save file is built from. Returning null lets the formatter resolve
    /// those types the usual way, while any other type name throws, so Deserialize fails instead of
    /// building that object. Generic List names carry assembly-qualified type arguments, so they
    /// are matched by prefix.
    /// </summary>
    public override Type BindToType(string assemblyName, string typeName)
    {
        if (typeName == "SaveGameData"
            || typeName == "SaveGameData+LevelData"
            || typeName == "SaveGameData+LevelData[]"
            || typeName == "System.DateTime"
            || typeName == "System.String"
            || typeName == "System.Int32"
            || typeName == "System.Int32[]"
            || typeName.StartsWith("System.Collections.Generic.List`1[[SaveGameData+LevelData,")
            || typeName.StartsWith("System.Collections.Generic.List`1[[System.Int32,"))
        {
            return null;
        }

        throw new SerializationException("Unexpected type in save data: " + typeName);
    }
}

/// <summary>
/// The private field names and the nested LevelData name form the serialized file layout, and the
/// binder above matches SaveGameData+LevelData by name. Renaming them stops older files from
/// loading.
/// </summary>
[Serializable]
public class SaveGameData
{
    [Serializable]
    class LevelData
    {
        public int mapIndex;
        public int levelIndex;
        public int starsCount;
        public int score;

        /// <summary>
        /// The star parameter fills starsCount.
        /// </summary>
        public LevelData(int mapIndex, int levelIndex, int star, int score)
        {
            starsCount = star;
            this.score = score;

            this.mapIndex = mapIndex;
            this.levelIndex = levelIndex;
        }
    }

    string version;
    int money;
    System.Collections.Generic.List<LevelData> levels;
    System.Collections.Generic.List<int> allLevelsUnlockedMaps;
    /// <summary>
    /// Local clock time at construction. LoadFromCloud compares it against the local file's
    /// timestamp to pick the newer copy.
    /// </summary>
    DateTime timestamp;

    /// <summary>
    /// Starts empty apart from the app version and the current time; SaveToCloud fills in the
    /// levels, unlocked maps and money.
    /// </summary>
    public SaveGameData()
    {
        version = Application.version;
        money = 0;
        levels = new System.Collections.Generic.List<LevelData>();
        allLevelsUnlockedMaps = new System.Collections.Generic.List<int>();
        timestamp = DateTime.Now;
    }

    public void AddAllLevelsUnlockedMap(int mapIndex)
    {
        allLevelsUnlockedMaps.Add(mapIndex);
    }

    public void AddLevelData(int mapIndex, int levelIndex, int star, int score)
    {
        SELVILINDebug.Log("AddLevelData: " + mapIndex + " : " + levelIndex + " : " + star + " : " + score);
        levels.Add(new LevelData(mapIndex, levelIndex, star, score));
    }

    public void SetMoney(int money)
    {
        this.money = money;
    }

    public DateTime Timestamp
    {
        get { return timestamp; }
        set { timestamp = value; }
    }

    /// <summary>
    /// Replays each saved level through GameData.Save in list order, so the last entry becomes the
    /// last played map and level. The profile Score is raised to the sum of all level scores only
    /// when that sum is higher; for example, entries of 100 and 250 give 350. Money, by contrast,
    /// is overwritten with the saved value.
    /// </summary>
    public void RestoreData()
    {
        int score = 0;

        foreach (var item in levels)
        {
            score += item.score;
            SELVILINDebug.Log("Loaded Data: " + item.mapIndex + " : " + item.levelIndex + " : " + item.starsCount + " : " + item.score);
            GameData.Save(item.mapIndex, item.levelIndex, item.starsCount, item.score);
        }

        foreach (var item in allLevelsUnlockedMaps)
        {
            GameData.SetIsAllLevelsUnlocked(item);
        }

        if (Singleton<ProfileManager>.Instance.Score < score)
        {
            Singleton<ProfileManager>.Instance.Score = score;
        }

        // Replaced outright, even when the current profile holds more money.
        Singleton<ProfileManager>.Instance.Money = money;
    }
}
