/*
 * Keeps a capped pool of attempts in SafeNS storage: the count under "attempts" and, under
 * "attempts_list", underscore-joined DateTime binary values, one per pending restore. AttemptUsed
 * spends one attempt and queues its restore 10 minutes after the latest queued one. While enabled,
 * the component counts down to the earliest entry in Update and, when it is due, adds an attempt
 * back and rewrites both keys. AttemptAdd grants attempts, and the notification methods cancel
 * their last scheduled Android notification by stored id before scheduling a new one when
 * "_notify" is true.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

public class nGuiAttempt : MonoBehaviour {
    public UILabel StarsCount;
    public UIPanel DonatePanel;
    public BralatraDonate Donate;
    public UIPanel ThisPanel;

    /// <summary>
    /// Cached attempt count shown by Update; DoUpdate refreshes it from storage and each restore in
    /// Update bumps it.
    /// </summary>
    private int _count;
    private const int MaxAttempts = 10;
    private const double AttemptRestoringMinutes = 10; // 10 min for restoring one

    /// <summary>
    /// Pending restore times in ascending order, so index 0 is the next one due; empty when nothing
    /// is queued or the count is at the cap.
    /// </summary>
    private List<System.DateTime> _times;

    private void OnEnable() {
        Messenger.AddListener("LampsAdded", DoUpdate);
        Messenger.AddListener("UpdtMsgs", DoUpdate);
        DoUpdate();
    }

    private void OnDisable() {
        Messenger.RemoveListener("LampsAdded", DoUpdate);
        Messenger.RemoveListener("UpdtMsgs", DoUpdate);
    }

    private void DoUpdate() {
        var nsSafe = new SafeNS("BRALATRA_Obj2");
        SafeNS.Load();
        bool exists;
        int starsCount = 0;
        starsCount = nsSafe.Get<int>("attempts", out exists);
        if (!exists) starsCount = 0;
        _count = starsCount;

        var timesList = nsSafe.Get<string>("attempts_list", out exists);
        // At or above the cap no restore should be pending, so the stored queue is wiped too,
        // matching the empty in-memory list.
        if (!exists || String.IsNullOrEmpty(timesList) || _count >= MaxAttempts) {
            _times = new List<DateTime>();
            if (_count >= MaxAttempts) {
                nsSafe.Set<string>("attempts_list", string.Empty);
                SafeNS.Save();
            }
        } else {
            // The entries are sorted after parsing because Update only ever checks the first
            // element.
            _times = timesList.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries).Select(s1 => DateTime.FromBinary(Convert.ToInt64(s1))).OrderBy(d => d).ToList();
        }
    }

    private void OnClick() {
        if (Door.IsOpening) {
            return;
        }

        Donate.LastPanel = null;
        DonatePanel.Show();
    }

    private void Update() {
        StarsCount.text = _count.ToString("0");

        // With nothing queued, the label shows only the count.
        if (_times == null || _times.Count == 0) {
            return;
        }

        var now = UnbiasedTime.Instance.Now();
        var nearTime = _times[0];

        // The countdown is shown as total minutes and seconds: 1 h 5 min 7 s left prints the
        // count, a line break, then 65:07.
        if (now < nearTime && _count < MaxAttempts) {
            var timeLeft = nearTime - now;
            StarsCount.text = String.Format("{0}\r\n{1:0}:{2:00}", _count, timeLeft.Minutes + timeLeft.Hours * 60, timeLeft.Seconds);
        } else {
            // The due entry is consumed and the count is read again from storage before
            // incrementing, so attempts spent or added elsewhere since DoUpdate are kept. One
            // entry is handled per frame, so several overdue restores come back over consecutive
            // frames.
            _times.RemoveAt(0);
            var nsSafe = new SafeNS("BRALATRA_Obj2");
            SafeNS.Load();
            bool exists;
            int starsCount = 0;
            starsCount = nsSafe.Get<int>("attempts", out exists);
            if (!exists) starsCount = 0;
            starsCount++;
            _count = starsCount;
            nsSafe.Set<int>("attempts", _count);

            // Reaching the cap drops the remaining restores, as DoUpdate and AttemptAdd do.
            if (_count >= MaxAttempts) {
                _times.Clear();
            }

            if (_times.Count == 0) {
                nsSafe.Set<string>("attempts_list", string.Empty);
            } else {
                // Written back in the same underscore-joined binary format that DoUpdate,
                // AttemptUsed and SetNotification parse.
                nsSafe.Set<string>("attempts_list", _times.Select(dt => dt.ToBinary().ToString()).Aggregate((s1, s2) => s1 + "_" + s2));
            }
            SafeNS.Save();

            // UpdtMap lets listeners such as nGuiGate check their state again after the count
            // changes.
            Messenger.Invoke("UpdtMap");
        }
    }

    /// <summary>
    /// True when at least one attempt is stored; a missing key counts as zero.
    /// </summary>
    public static bool AttemptsAvailable() {
        var nsSafe = new SafeNS("BRALATRA_Obj2");
        SafeNS.Load();
        bool exists;
        int starsCount = 0;
        starsCount = nsSafe.Get<int>("attempts", out exists);
        if (!exists) starsCount = 0;
        return starsCount > 0;
    }

    public static void AttemptUsed(bool skipCheck = false) {
        // Outside scenes whose name contains "menu", chapter 1 levels up to 5 spend nothing;
        // skipCheck bypasses this exemption.
        if (!skipCheck && !Application.loadedLevelName.ToLowerInvariant().Contains("menu")) {
            int ch, lvl;
            BralatraSwithPanelOnLoad.Instance.LevelInfo.GetSceneParams(Application.loadedLevelName, out ch, out lvl);
            if (ch == 1 && lvl <= 5) {
                return;
            }
        }
        var nsSafe = new SafeNS("BRALATRA_Obj2");
        SafeNS.Load();
        bool exists;
        int starsCount = 0;
        starsCount = nsSafe.Get<int>("attempts", out exists);
        if (!exists) starsCount = 0;

        // With no attempts left, nothing is spent and no restore is queued.
        if (starsCount > 0) {
            starsCount--;
        } else {
            return;
        }

        nsSafe.Set<int>("attempts", starsCount);
        var timesList = nsSafe.Get<string>("attempts_list", out exists);
        List<System.DateTime> timesList1;
        // A count still at or above the cap after spending discards any stored queue; an empty
        // stored string splits into an empty list.
        if (!exists || starsCount >= MaxAttempts) {
            timesList1 = new List<DateTime>();
        } else {
            timesList1 = timesList.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries).Select(s => DateTime.FromBinary(Convert.ToInt64(s))).OrderBy(d => d).ToList();
        }
            
        // Restores are chained: each new one is due 10 minutes after the latest queued entry, or
        // after now when the queue is empty. Spending three attempts at 12:00 queues 12:10, 12:20
        // and 12:30.
        var lastTime = timesList1.Count > 0 ? timesList1.Last() : UnbiasedTime.Instance.Now();
        timesList1.Add(lastTime.AddMinutes(AttemptRestoringMinutes));

        // The list holds at least the entry just added, so Aggregate has an element to start from.
        var timesList2 = timesList1.Select(dt => dt.ToBinary().ToString()).Aggregate((s1, s2) => s1 + "_" + s2);

        nsSafe.Set<string>("attempts_list", timesList2);
        SafeNS.Save();

        // The attempts notification is scheduled only when the last attempt is used, once its
        // restore is queued.
        if (starsCount == 0) {
            SetNotification();
        }
    }

    public static void AttemptAdd(int count, bool limit = false) {
        var nsSafe = new SafeNS("BRALATRA_Obj2");
        SafeNS.Load();
        bool exists;
        int starsCount = 0;
        starsCount = nsSafe.Get<int>("attempts", out exists);
        if (!exists) starsCount = 0;

        // With limit set, a grant is refused once the count has reached the cap; without it the
        // count can go past MaxAttempts.
        if (limit && starsCount >= MaxAttempts) {
            return;
        }

        starsCount += count;
        // At the cap, pending restores are dropped; below it, the queue is left unchanged.
        if (starsCount >= MaxAttempts) {
            nsSafe.Set<string>("attempts_list", string.Empty);
        }

        nsSafe.Set<int>("attempts", starsCount);
        SafeNS.Save();

        // Components listening for LampsAdded, this one included, read storage again.
        Messenger.Invoke("LampsAdded");
    }

    public static void SetNotification() {
        var nsSafe = new SafeNS("BRALATRA_Obj2");
        SafeNS.Load();
        bool exists;

        // The previous attempts notification is cancelled before the _notify check, so turning
        // notifications off still removes the one already scheduled; a stored id of -1 is not
        // cancelled.
        var tmp = nsSafe.Get<int>("_lastNotificationAttempts", out exists);
        if (exists && tmp != -1) {
            EtceteraAndroid.cancelNotification(tmp);
        }

        bool notify = nsSafe.Get<bool>("_notify", out exists);
        if (!exists) notify = false;
        if (!notify) {
            Debug.Log("Notifications disabled");
            return;
        }
        
        var timesList = nsSafe.Get<string>("attempts_list", out exists);
        if (!exists) {
            return;
        }
        
        var timesList1 = timesList.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries).Select(s => DateTime.FromBinary(Convert.ToInt64(s))).OrderBy(d => d).ToList();

        if (timesList1.Count == 0) {
            return;
        }

        // The delay runs to the last queued restore: with entries due in 10, 20 and 30 minutes it
        // is 1800 seconds.
        var diff = timesList1.Last() - UnbiasedTime.Instance.Now();
        tmp = EtceteraAndroid.scheduleNotification((long)diff.TotalSeconds, I2.Loc.ScriptLocalization.code_notify_attempts, string.Empty, I2.Loc.ScriptLocalization.code_notify_attempts, string.Empty);
        nsSafe.Set<int>("_lastNotificationAttempts", tmp);
        Debug.Log(String.Format("Notification must fire after {0} seconds", diff.TotalSeconds));

        SafeNS.Save();
    }

    public static void SetWeekNotification() {
        var nsSafe = new SafeNS("BRALATRA_Obj2");
        SafeNS.Load();
        bool exists;

        var tmp = nsSafe.Get<int>("_lastNotificationWeek", out exists);
        if (exists && tmp != -1) {
            Debug.Log("Canceled last week notification with id: " + tmp);
            EtceteraAndroid.cancelNotification(tmp);
        }

        bool notify = nsSafe.Get<bool>("_notify", out exists);
        if (!exists) notify = false;
        if (!notify) {
            Debug.Log("Notifications disabled");
            return;
        }

        // A fixed 7-day delay, 604800 seconds, counted from each call; the stored id lets the next
        // call cancel this one.
        var diff = new TimeSpan(7, 0, 0, 0);
        tmp = EtceteraAndroid.scheduleNotification((long)diff.TotalSeconds, I2.Loc.ScriptLocalization.code_notify_week, string.Empty, I2.Loc.ScriptLocalization.code_notify_week, string.Empty);
        nsSafe.Set<int>("_lastNotificationWeek", tmp);
        Debug.Log(String.Format("Week Notification must fire after {0} seconds", diff.TotalSeconds));

        SafeNS.Save();
    }

    public static void SetLoteryNotification() {
        var nsSafe = new SafeNS("BRALATRA_Obj2");
        SafeNS.Load();
        bool exists;

        var tmp = nsSafe.Get<int>("_lastNotificationLotery", out exists);
        if (exists && tmp != -1) {
            Debug.Log("Canceled last lotery notification with id: " + tmp);
            EtceteraAndroid.cancelNotification(tmp);
        }

        bool notify = nsSafe.Get<bool>("_notify", out exists);
        if (!exists) notify = false;
        if (!notify) {
            Debug.Log("Notifications disabled");
            return;
        }

        // The same pattern as SetWeekNotification, with a 1-day delay of 86400 seconds.
        var diff = new TimeSpan(1, 0, 0, 0);
        tmp = EtceteraAndroid.scheduleNotification((long)diff.TotalSeconds, I2.Loc.ScriptLocalization.code_notify_lotery, string.Empty, I2.Loc.ScriptLocalization.code_notify_lotery, string.Empty);
        nsSafe.Set<int>("_lastNotificationLotery", tmp);
        Debug.Log(String.Format("Lotery Notification must fire after {0} seconds", diff.TotalSeconds));

        SafeNS.Save();
    }
}
