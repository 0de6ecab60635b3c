// Stand-in for Prime31's Play Game Services plugin (PlayGameServices, GPGManager, GPGAchievementMetadata): sign-in, achievements with steps, cloud state slots.
using System;
using System.Collections.Generic;
using Prime31;
using UnityEngine;

public class GPGAchievementMetadata
{
    public string achievementId;
    public int completedSteps;
    public int numberOfSteps;
    public bool revealed;
}

public static class PlayGameServices
{
    public static bool SignedIn;
    public static bool StandInSignInFails;
    public static string PlayerId = "player";
    public static int AchievementsShown;
    public static Dictionary<int, string> CloudSlots = new Dictionary<int, string>();
    public static Dictionary<string, GPGAchievementMetadata> Achievements = new Dictionary<string, GPGAchievementMetadata>();

    // The achievements the game names, as set up for it on the service: id and number of steps.
    static readonly string[] Defined =
    {
        "YOUR_ACHIEVEMENT_ID_1:100", "YOUR_ACHIEVEMENT_ID_2:500", "YOUR_ACHIEVEMENT_ID_3:1000", "YOUR_ACHIEVEMENT_ID_4:5000",
        "YOUR_ACHIEVEMENT_ID_5:1", "YOUR_ACHIEVEMENT_ID_6:1", "YOUR_ACHIEVEMENT_ID_7:1", "YOUR_ACHIEVEMENT_ID_8:1",
        "YOUR_ACHIEVEMENT_ID_9:1", "YOUR_ACHIEVEMENT_ID:10", "ACHIEVEMENT_ID_PLACEHOLDER:1", "ACHIEVEMENT_ID_GAME_OVER:10",
        "ACHIEVEMENT_ID_TELEPORT_1:100", "ACHIEVEMENT_ID_TELEPORT_2:500", "ACHIEVEMENT_ID_TELEPORT_3:1000", "ACHIEVEMENT_ID_TELEPORT_4:5000",
        "ACHIEVEMENT_ID_CHAPTER_1:1", "ACHIEVEMENT_ID_CHAPTER_2:1", "ACHIEVEMENT_ID_CHAPTER_3:1",
        "CgkIqPvoi4YZEAIQBQ:100", "CgkIqPvoi4YZEAIQBw:500", "CgkIqPvoi4YZEAIQBg:1000", "CgkIqPvoi4YZEAIQCA:5000",
        "YOUR_ACHIEVEMENT_LAMPS_PRESENTED_ID:10"
    };

    static PlayGameServices()
    {
        StandInResetAchievements();
    }

    public static void StandInResetAchievements()
    {
        Achievements.Clear();
        foreach (var d in Defined)
        {
            var parts = d.Split(':');
            Achievements[parts[0]] = new GPGAchievementMetadata { achievementId = parts[0], numberOfSteps = int.Parse(parts[1]) };
        }
    }

    public static bool isSignedIn()
    {
        return SignedIn;
    }

    /// <summary>
    /// No sign-in dialog appears, unlike the real plugin: on the next frame, StandInSignInFails
    /// alone decides whether success or failure is raised.
    /// </summary>
    public static void authenticate()
    {
        StandInRunner.Later(() =>
        {
            if (StandInSignInFails)
            {
                GPGManager.RaiseAuthenticationFailed("Sign-in failed");
                return;
            }
            SignedIn = true;
            GPGManager.RaiseAuthenticationSucceeded(PlayerId);
        });
    }

    public static List<GPGAchievementMetadata> getAllAchievementMetadata()
    {
        return new List<GPGAchievementMetadata>(Achievements.Values);
    }

    static GPGAchievementMetadata Find(string achievementId)
    {
        GPGAchievementMetadata a;
        if (!SignedIn || !Achievements.TryGetValue(achievementId, out a))
        {
            Debug.Log("Achievement not recorded (signed in: " + SignedIn + "): " + achievementId);
            return null;
        }
        return a;
    }

    public static void incrementAchievement(string achievementId, int numSteps)
    {
        var a = Find(achievementId);
        if (a != null)
            a.completedSteps = Math.Min(a.numberOfSteps, a.completedSteps + numSteps);
    }

    /// <summary>
    /// The showsCompletionNotification argument is ignored, so no unlock notification is shown
    /// here.
    /// </summary>
    public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
    {
        var a = Find(achievementId);
        if (a != null)
            a.completedSteps = a.numberOfSteps;
    }

    public static void revealAchievement(string achievementId)
    {
        var a = Find(achievementId);
        if (a != null)
            a.revealed = true;
    }

    /// <summary>
    /// No achievements screen opens here, unlike the real plugin: the call only counts in
    /// AchievementsShown, and only while signed in.
    /// </summary>
    public static void showAchievements()
    {
        if (SignedIn)
            AchievementsShown++;
    }

    public static void setStateData(string data, int key)
    {
        if (SignedIn)
            CloudSlots[key] = data;
    }

    public static string stateDataForKey(int key)
    {
        string data;
        return SignedIn && CloudSlots.TryGetValue(key, out data) ? data : null;
    }

    public static void loadCloudDataForKey(int key, bool useRemoteDataForConflictResolution)
    {
        StandInRunner.Later(() =>
        {
            string data;
            if (!SignedIn)
                GPGManager.RaiseLoadCloudDataFailed("Not signed in");
            else if (!CloudSlots.TryGetValue(key, out data))
                GPGManager.RaiseLoadCloudDataFailed("No data for key " + key);
            else
                GPGManager.RaiseLoadCloudDataSucceeded(key, data);
        });
    }
}

public static class GPGManager
{
    public static event Action<string> authenticationSucceededEvent;
    public static event Action<string> authenticationFailedEvent;
    public static event Action<int, string> loadCloudDataForKeySucceededEvent;
    public static event Action<string> loadCloudDataForKeyFailedEvent;

    internal static void RaiseAuthenticationSucceeded(string playerId)
    {
        if (authenticationSucceededEvent != null) authenticationSucceededEvent(playerId);
    }

    internal static void RaiseAuthenticationFailed(string error)
    {
        if (authenticationFailedEvent != null) authenticationFailedEvent(error);
    }

    internal static void RaiseLoadCloudDataSucceeded(int key, string data)
    {
        if (loadCloudDataForKeySucceededEvent != null) loadCloudDataForKeySucceededEvent(key, data);
    }

    internal static void RaiseLoadCloudDataFailed(string error)
    {
        if (loadCloudDataForKeyFailedEvent != null) loadCloudDataForKeyFailedEvent(error);
    }
}
