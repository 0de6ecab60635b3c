// Stand-in for Prime31's Flurry analytics plugin (FlurryAndroid): sessions, logged events and user data are kept in static lists/fields.
using System.Collections.Generic;

public class FlurryEvent
{
    public string Name;
    public Dictionary<string, string> Parameters;
    public bool Timed;
    public bool Ended;
}

public static class FlurryAndroid
{
    public static string ApiKey;
    public static bool SessionStarted;
    public static string UserId;
    public static int Age;
    public static byte Gender = 255;
    public static List<FlurryEvent> Events = new List<FlurryEvent>();

    /// <summary>
    /// The initializeInAppAds and enableTestAds arguments are ignored here: no ads are set up,
    /// nothing reaches Flurry, and logged events only collect in Events.
    /// </summary>
    public static void onStartSession(string apiKey, bool initializeInAppAds, bool enableTestAds)
    {
        ApiKey = apiKey;
        SessionStarted = true;
    }

    public static void logEvent(string eventName)
    {
        logEvent(eventName, null, false);
    }

    public static void logEvent(string eventName, Dictionary<string, string> parameters)
    {
        logEvent(eventName, parameters, false);
    }

    public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed)
    {
        Events.Add(new FlurryEvent
        {
            Name = eventName, Timed = isTimed,
            Parameters = parameters == null ? new Dictionary<string, string>() : new Dictionary<string, string>(parameters)
        });
    }

    public static void endTimedEvent(string eventName)
    {
        endTimedEvent(eventName, null);
    }

    public static void endTimedEvent(string eventName, Dictionary<string, string> parameters)
    {
        var e = Events.FindLast(x => x.Name == eventName && x.Timed && !x.Ended);
        if (e == null)
            return;
        e.Ended = true;
        if (parameters != null)
            foreach (var p in parameters)
                e.Parameters[p.Key] = p.Value;
    }

    public static void setUserID(string userId)
    {
        UserId = userId;
    }

    public static void setAge(int age)
    {
        Age = age;
    }

    public static void setGender(byte gender)
    {
        Gender = gender;
    }
}
