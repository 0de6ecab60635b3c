// Stand-in for Prime31's Twitter plugin (TwitterAndroid, TwitterManager): login with the account the host sets in TwitterAndroid.StandIn, posts kept.
using System;
using System.Collections.Generic;
using Prime31;
using UnityEngine;

public static class TwitterAndroid
{
    public static class StandIn
    {
        public static string User;
        public static bool LoggedIn;
        public static string ConsumerKey;
        public static List<string> Posts = new List<string>();
    }

    public static void init(string consumerKey, string consumerSecret)
    {
        StandIn.ConsumerKey = consumerKey;
    }

    public static bool isLoggedIn()
    {
        return StandIn.LoggedIn;
    }

    /// <summary>
    /// No dialog opens here: the login succeeds on the next frame as StandIn.User, and when it is
    /// null only a log line follows and no event is raised.
    /// </summary>
    public static void showLoginDialog()
    {
        StandInRunner.Later(() =>
        {
            if (StandIn.User == null)
            {
                Debug.Log("Twitter login cancelled: no account");
                return;
            }
            StandIn.LoggedIn = true;
            TwitterManager.RaiseLoginSucceeded(StandIn.User);
        });
    }

    /// <summary>
    /// Nothing is sent to Twitter. The reply carries only id_str, text and user.screen_name, and
    /// id_str counts this run's posts from 1.
    /// </summary>
    public static void postStatusUpdate(string status)
    {
        if (!StandIn.LoggedIn)
        {
            Debug.Log("Twitter post refused: not logged in");
            return;
        }
        StandIn.Posts.Add(status);
        var id = StandIn.Posts.Count;
        StandInRunner.Later(() => TwitterManager.RaiseRequestDidFinish(new Dictionary<string, object>
        {
            { "id_str", id.ToString() }, { "text", status },
            { "user", new Dictionary<string, object> { { "screen_name", StandIn.User } } }
        }));
    }
}

public static class TwitterManager
{
    public static event Action<string> loginSucceededEvent;
    public static event Action<object> requestDidFinishEvent;

    internal static void RaiseLoginSucceeded(string user)
    {
        if (loginSucceededEvent != null) loginSucceededEvent(user);
    }

    internal static void RaiseRequestDidFinish(object result)
    {
        if (requestDidFinishEvent != null) requestDidFinishEvent(result);
    }
}
