/*
 * Holds one static key-value table of save data that every SafeNS instance shares, and moves it as
 * JSON between memory, PlayerPrefs and Play Games cloud slot 0. Save passes the encoded table
 * through Safe2.Caesar with 54 before storing it under AppName, and LoadCloud reads it back with
 * -54 before decoding. The cloud methods exchange the unshifted JSON and then call Save to keep a
 * local copy. Set changes memory only, so Save or CloudSave must follow for a value to persist.
 */
using System.Collections;
using UnityEngine;

public class SafeNS
{
    /// <summary>
    /// Writes the static BaseKey, so the newest instance's key becomes the PlayerPrefs key for
    /// every instance and for the static methods.
    /// </summary>
    public SafeNS(string Key)
    {
        BaseKey = Key;
    }

    static Hashtable Items = new Hashtable();
    static string AppName = "player";

    public void Set<T>(string key, T value)
    {
        Items[key] = value;
    }

    public T Get<T>(string key)
    {
        // A missing key and a stored null both yield default(T); a stored value of another type
        // (numbers come back from JSON as double) is converted to T.
        var v = Items[key];
        if (v == null)
            return default(T);
        return v is T ? (T) v : (T) System.Convert.ChangeType(v, typeof(T));
    }

    public T Get<T>(string key, out bool done)
    {
        var v = Items[key];
        if (v == null)
        {
            done = false;
            return default(T);
        }
        done = true;
        return v is T ? (T) v : (T) System.Convert.ChangeType(v, typeof(T));
    }

    public int Get(string key, out bool done)
    {
        // A missing key or a stored null gives done false and 0; anything else goes through
        // Convert.ToInt32, so a stored 2.6 yields 3.
        var v = Items[key];
        if (v == null)
        {
            done = false;
            return 0;
        }
        done = true;
        return System.Convert.ToInt32(v);
    }

    public static void Save()
    {
        var str = MiniJSON.JsonEncode(Items);
        if (string.IsNullOrEmpty(str))
            return;
        str = Safe2.Caesar(str, 54);
        PlayerPrefs.SetString(AppName, str);
        PlayerPrefs.Save();
    }

    public static void CloudClear()
    {
        Debug.Log("CloudClear");
        Items.Clear();
        Save();
        BralatraSwithPanelOnLoad.ApplyDefaultSave();
    }

    public static void CloudLoad()
    {
        var str = PlayGameServices.stateDataForKey(0);
        Debug.Log("CloudLoad "+str);
        // A null cloud string leaves the current table untouched; otherwise the decoded table
        // replaces it and is also saved locally.
        if (str == null)
            return;
        Items.Clear();
        Items = (Hashtable) MiniJSON.JsonDecode(str);
        Save();
    }

    public static void CloudSave()
    {
        var str = MiniJSON.JsonEncode(Items);
        Debug.Log("CloudSave "+str);
        if (string.IsNullOrEmpty(str))
            return;
        PlayGameServices.setStateData(str, 0);
        Save();
    }

    public static void LoadCloud()
    {
        Items.Clear();
        if (!PlayerPrefs.HasKey(AppName))
            return;
        var str = PlayerPrefs.GetString(AppName);
        str = Safe2.Caesar(str, -54);
        Items = (Hashtable) MiniJSON.JsonDecode(str);
    }

    public static void ApplyServerSaves(string data)
    {
        var loadedSaves = (Hashtable) MiniJSON.JsonDecode(data);

        Server.UpdateHashes(loadedSaves, Items);
    }
    public static void Load()
    {
        LoadCloud();
    }

    public static string BaseKey
    {
        get { return AppName; }
        set { AppName = value; }
    }

    public int Count
    {
        get { return Items.Count; }
    }

    public Hashtable GetClone
    {
        get { return Items.Clone() as Hashtable; }
    }
}
