using SQLite4Unity3d;
using UnityEngine;
using System.IO;

public class Database {
    private SQLiteConnection _connection;
        public Database(string DatabaseName)
    {
            var dbPath = string.Format(@"{0}/{1}", Application.persistentDataPath, DatabaseName);

            if (!File.Exists(dbPath))
            {
                UnityEngine.Debug.Log("Database not in Persistent path");
                // If the path doesn't exist, the file will path will be the StreamingAssets.
                // // Check StreamingAssets for more reference:  http://docs.unity3d.com/Documentation/Manual/StreamingAssets.html
                var loadDb = new UnityEngine.WWW("jar:file://" + Application.dataPath + "!/assets/" + DatabaseName);  // this is the path to your StreamingAssets in android
                while (!loadDb.isDone) { }

                File.WriteAllBytes(dbPath, loadDb.bytes);
                UnityEngine.Debug.Log("Database written");
            }

    var filepath = dbPath;
#if UNITY_EDITOR
    filepath = string.Format(@"Assets/_Dictonary/{0}", DatabaseName);
#endif

            _connection = new SQLiteConnection(filepath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, false);

    SELVILINDebug.Log("Final PATH: " + filepath);
    }
    public SQLiteConnection Connection
    {
        get
        {
            return _connection;
        }
    }
}
