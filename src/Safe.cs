/*
 * Keeps values in one static in-memory Hashtable shared across the whole app and keyed by string.
 * Nothing is persisted, and Set overwrites any earlier value under the same key.
 */
using System.Collections;

public static class Safe
{
    #region Variables

    private const string AppName = "SleepWalkers";
    private static Hashtable Items = new Hashtable();

    #endregion

    #region Interface



    #endregion

    #region Implementation

    public static void Set<T>(string key, T value)
    {
        Items[key] = value;
    }

    public static T Get<T>(string key)
    {
        var r = Items[key];
        // A missing key and a stored null both give default(T). A value of another type makes the
        // cast throw.
        if (r == null)
        {
            return default(T);
        }
        return (T) r;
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
        return (T)r;
    }

    public static int Get(string key, out bool done)
    {
        var r = Items[key];
        if (r == null)
        {
            done = false;
            return default(int);
        }
        done = true;
        // Unlike the generic overloads, this one converts with Convert.ToInt32, so a stored long
        // or a string such as "12" still comes back as 12.
        return System.Convert.ToInt32(r);
    }

    #endregion
}
