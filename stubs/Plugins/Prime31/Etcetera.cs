// Stand-in for Prime31's Etcetera plugin (EtceteraAndroid): local notifications scheduled (kept with their fire time) and cancelled.
using System;
using System.Collections.Generic;

public class ScheduledNotification
{
    public int Id;
    public DateTime FireTime;
    public string Title;
    public string Subtitle;
    public string TickerText;
    public string ExtraData;
}

public static class EtceteraAndroid
{
    static int _lastId;
    public static List<ScheduledNotification> Notifications = new List<ScheduledNotification>();

    /// <summary>
    /// Nothing reaches the device, and the returned id comes from this counter, so the first is 1.
    /// </summary>
    public static int scheduleNotification(long secondsFromNow, string title, string subtitle, string tickerText, string extraData)
    {
        Notifications.Add(new ScheduledNotification
        {
            Id = ++_lastId, FireTime = DateTime.Now.AddSeconds(secondsFromNow),
            Title = title, Subtitle = subtitle, TickerText = tickerText, ExtraData = extraData
        });
        return _lastId;
    }

    public static void cancelNotification(int notificationId)
    {
        Notifications.RemoveAll(n => n.Id == notificationId);
    }
}
