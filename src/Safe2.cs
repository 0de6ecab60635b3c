/*
 * Holds a static key-value table that Save writes to Unity PlayerPrefs as one JSON string under
 * the BaseKey key, after shifting every character by CaesarKey. Set marks the table unsaved, and
 * Save marks it saved. Load clears the in-memory table and reads the stored one back, so values
 * set since the last Save are lost if Load runs first. SetSingle and GetSingle go through SafeNS
 * for a single scoped key instead.
 */
using System;
using System.Collections;
using System.Text;

public static class Safe2
{
    #region Variables

    private static string AppName = "player";
    private static Hashtable Items = new Hashtable();
    public const short CaesarKey = 54;
    #endregion




    public static void SetSingle<T>(string bKey, string kKey, T val)
    {
        var bb = new SafeNS(bKey);
        SafeNS.Load();
        bb.Set(kKey, val);
        SafeNS.Save();
    }

    public static bool GetSingle<T>(string bKey, string kKey, out T val)
    {
        var bb = new SafeNS(bKey);
        SafeNS.Load();
        bool done;
        val = bb.Get<T>(kKey, out done);
        return done;
    }

    #region Interface

    public static void Set<T>(string key, T value)
    {
        Items[key] = value;
        IsSaved = false;
    }

    public static T Get<T>(string key, out bool done)
    {
        var r = Items[key];
        if (r == null)
        {
            done = false;
            return default(T);
        }
        done = true;
        // Values decoded from JSON may not have the requested type, so anything that is not
        // already a T goes through Convert.ChangeType, which throws if no conversion exists.
        return r is T ? (T)r : (T)Convert.ChangeType(r, typeof(T));
    }

    public static void Save()
    {
        var save = MiniJSON.JsonEncode(Items);
        // An empty encoding writes nothing and leaves IsSaved unchanged.
        if (string.IsNullOrEmpty(save))
        {
            return;
        }
        save = save.Caesar(CaesarKey);
        UnityEngine.PlayerPrefs.SetString(AppName, save);
        UnityEngine.PlayerPrefs.Save();
        IsSaved = true;
    }

    public static void Load()
    {
        IsSaved = true;
        Items.Clear();
        if (!UnityEngine.PlayerPrefs.HasKey(AppName))
        {
            return;
        }
        var save = UnityEngine.PlayerPrefs.GetString(AppName);
        save = save.Caesar(-CaesarKey);
        // The decoded table replaces Items entirely rather than merging into it.
        Items = (Hashtable)MiniJSON.JsonDecode(save);
    }

    #endregion

    public static string BaseKey
    {
        get { return AppName; }
        set
        { 
            AppName = value;
        }
    }

    public static int Count
    {
        get { return Items.Count; }
    }

    public static Hashtable GetClone
    {
        get { return (Hashtable)Items.Clone(); }
    }

    #region Caesar

    public static string Caesar(this string source, short shift)
    {
        // Example: 'A' (65) with shift 54 becomes 119 ('w'), and Load's shift of -54 turns it back
        // into 65. A result above 65535 has 65535 subtracted, and one below zero has 65535 added.
        var maxChar = Convert.ToInt32(65535);
        var minChar = Convert.ToInt32(0);
        var buffer = source.ToCharArray();
        for (var i = 0; i < buffer.Length; i++)
        {
            int shifted = Convert.ToInt32(buffer[i]) + shift;
            if (shifted > maxChar)
                shifted -= maxChar;
            else if (shifted < minChar)
                shifted += maxChar;

            buffer[i] = Convert.ToChar(shifted);
        }
        return new string(buffer);
    }

    #endregion
    
    public static bool IsSaved { get; private set; }
}
