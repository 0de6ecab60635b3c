// Stand-in for Prime31's Facebook plugin (Facebook, FacebookAndroid, FacebookManager, FacebookMeResult): a social graph the host fills in Facebook.StandIn.
using System;
using System.Collections.Generic;
using System.Globalization;
using Prime31;
using UnityEngine;

public class FacebookUser
{
    public string Id;
    public string Name;
    public string Gender;
    public DateTime Birthday;
    public bool Installed;
    public Texture2D Avatar;

    internal Dictionary<string, object> ToGraph()
    {
        // first_name repeats the whole name here, while the Graph API gives only the first name.
        var d = new Dictionary<string, object> { { "id", Id }, { "name", Name }, { "first_name", Name }, { "installed", Installed } };
        if (Gender != null)
            d["gender"] = Gender;
        if (Birthday != default(DateTime))
            d["birthday"] = Birthday.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
        return d;
    }
}

public class FacebookRequest
{
    static int _next;
    public string Id = (++_next).ToString();
    public string FromId;
    public string FromName;
    public string Message;
    public string Data;
    public DateTime CreatedTime = DateTime.UtcNow;

    internal Dictionary<string, object> ToGraph()
    {
        return new Dictionary<string, object>
        {
            { "id", Id }, { "message", Message }, { "data", Data },
            { "created_time", CreatedTime.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) + "+0000" },
            { "from", new Dictionary<string, object> { { "id", FromId }, { "name", FromName } } }
        };
    }
}

public class FacebookMeResult
{
    public string id;
    public string name;
    public string first_name;
    public string gender;
    public string birthday;
}

public class Facebook
{
    public static class StandIn
    {
        public static FacebookUser Me;
        public static List<FacebookUser> Friends = new List<FacebookUser>();
        public static List<FacebookRequest> Requests = new List<FacebookRequest>();
        public static bool SessionValid;
        public static bool Initialized;
        public static string[] Permissions;
        public static List<KeyValuePair<string, Dictionary<string, string>>> Dialogs = new List<KeyValuePair<string, Dictionary<string, string>>>();
        public static List<string> GraphCalls = new List<string>();
    }

    static Facebook _instance;

    public static Facebook instance
    {
        get { return _instance ?? (_instance = new Facebook()); }
    }

    static FacebookUser Find(string id)
    {
        if (StandIn.Me != null && StandIn.Me.Id == id)
            return StandIn.Me;
        return StandIn.Friends.Find(f => f.Id == id);
    }

    public void fetchProfileImageForUserId(string userId, Action<Texture2D> completionHandler)
    {
        StandInRunner.Later(() =>
        {
            // An unknown id gives null here rather than an image downloaded from the Graph API.
            var user = Find(userId);
            completionHandler(user != null ? user.Avatar : null);
        });
    }

    public void getMe(Action<string, FacebookMeResult> completionHandler)
    {
        StandInRunner.Later(() =>
        {
            var me = StandIn.SessionValid ? StandIn.Me : null;
            if (me == null)
            {
                completionHandler("The session is not open", null);
                return;
            }
            completionHandler(null, new FacebookMeResult
            {
                id = me.Id, name = me.Name, first_name = me.Name, gender = me.Gender,
                birthday = me.Birthday == default(DateTime) ? null : me.Birthday.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture)
            });
        });
    }

    public void graphRequest(string path, Action<string, object> completionHandler)
    {
        graphRequest(path, HTTPVerb.GET, completionHandler);
    }

    public void graphRequest(string path, HTTPVerb verb, Action<string, object> completionHandler)
    {
        StandIn.GraphCalls.Add(verb + " " + path);
        StandInRunner.Later(() =>
        {
            string error;
            var result = Answer(path, verb, out error);
            completionHandler(error, result);
        });
    }

    static object Answer(string path, HTTPVerb verb, out string error)
    {
        error = null;
        // The query string is dropped, so fields or limit parameters change nothing here, unlike
        // the Graph API.
        var p = path.TrimStart('/').Split('?')[0];
        if (!StandIn.SessionValid || StandIn.Me == null)
            error = "The session is not open";
        else if (verb == HTTPVerb.DELETE)
        {
            if (StandIn.Requests.RemoveAll(r => r.Id == p) > 0)
                return "true";
            error = "Unknown object: " + p;
        }
        else if (p == "me")
            return StandIn.Me.ToGraph();
        else if (p == "me/friends")
            return new Dictionary<string, object> { { "data", StandIn.Friends.ConvertAll(f => (object)f.ToGraph()) } };
        else if (p == "me/apprequests")
            return new Dictionary<string, object> { { "data", StandIn.Requests.ConvertAll(r => (object)r.ToGraph()) } };
        else if (Find(p) != null)
            return Find(p).ToGraph();
        else
            error = "Unknown path: " + path;
        return null;
    }
}

public static class FacebookAndroid
{
    public static void init(bool enableLifecycleEvents)
    {
        Facebook.StandIn.Initialized = true;
    }

    public static bool isSessionValid()
    {
        return Facebook.StandIn.SessionValid;
    }

    public static void loginWithPublishPermissions(string[] permissions)
    {
        StandInRunner.Later(() =>
        {
            // Without an account nothing is raised, while the plugin would report a failed login.
            if (Facebook.StandIn.Me == null)
            {
                Debug.Log("Facebook login cancelled: no account");
                return;
            }
            Facebook.StandIn.SessionValid = true;
            Facebook.StandIn.Permissions = permissions;
            FacebookManager.RaiseSessionOpened();
        });
    }

    public static void showDialog(string dialogType, Dictionary<string, string> parameters)
    {
        Facebook.StandIn.Dialogs.Add(new KeyValuePair<string, Dictionary<string, string>>(dialogType, new Dictionary<string, string>(parameters)));
        // n counts the dialogs shown so far, so the request or post id in the returned URL is that
        // count, and no entry is added to StandIn.Requests, while a real apprequests dialog
        // creates a request.
        var n = Facebook.StandIn.Dialogs.Count;
        StandInRunner.Later(() =>
        {
            if (!Facebook.StandIn.SessionValid)
                FacebookManager.RaiseDialogFailed(new P31Error("The session is not open"));
            else if (dialogType == "apprequests")
                FacebookManager.RaiseDialogCompleted("fbconnect://success?request=" + n);
            else
                FacebookManager.RaiseDialogCompleted("fbconnect://success?post_id=" + Facebook.StandIn.Me.Id + "_" + n);
        });
    }
}

public static class FacebookManager
{
    public static event Action sessionOpenedEvent;
    public static event Action<string> dialogCompletedWithUrlEvent;
    public static event Action<P31Error> dialogFailedEvent;

    internal static void RaiseSessionOpened()
    {
        if (sessionOpenedEvent != null) sessionOpenedEvent();
    }

    internal static void RaiseDialogCompleted(string url)
    {
        if (dialogCompletedWithUrlEvent != null) dialogCompletedWithUrlEvent(url);
    }

    internal static void RaiseDialogFailed(P31Error error)
    {
        if (dialogFailedEvent != null) dialogFailedEvent(error);
    }
}
