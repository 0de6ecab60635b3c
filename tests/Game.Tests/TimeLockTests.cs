/*
 * Tests for TimeActivator. A button under a lock key comes up dimmed with its interactive
 * behaviours off, and turns back on once a later save puts the unlock time in the past and
 * "UpdateTA" is broadcast. Saved keys expire after the saved days plus hours, and the check is
 * still answered after Restart. The network time query yields null when the network is
 * unreachable. Each test writes keys with TimeActivator.Save before reading them.
 */
using System;
using UnityEngine;
using Xunit;

public class TimeLockTests : GameTest
{
    GameObject _button;

    public override void Dispose()
    {
        // Only the first test sets _button, so in the other tests this is skipped and only the
        // base cleanup runs.
        if (_button != null) _button.SetActive(false);
        base.Dispose();
    }

    [Fact]
    public void A_locked_button_is_dimmed_and_off_until_its_time()
    {
        // The key is saved with zero days, one hour and no start time before the button exists,
        // and the test expects the button to come up locked.
        TimeActivator.Save("gift", 0, 1);
        UIWidget hidden = null;
        Behaviour[] parts = null;
        Host.Build(() =>
        {
            _button = new GameObject("Gift");
            parts = new Behaviour[] { _button.AddComponent<UIButtonScale>(), _button.AddComponent<UIButtonOffset>(),
                _button.AddComponent<UIPlaySound>(), _button.AddComponent<UIButtonMessage>() };
            new GameObject("Icon").AddComponent<UISprite>().transform.parent = _button.transform;
            // The button holds exactly two widgets, the icon sprite and this deactivated label,
            // and both are expected at half alpha while locked.
            hidden = new GameObject("Label").AddComponent<UILabel>();
            hidden.transform.parent = _button.transform;
            hidden.gameObject.SetActive(false);
            _button.AddComponent<TimeActivator>().Key = "gift";
        });

        var widgets = _button.GetComponentsInChildren<UIWidget>();
        Assert.Equal(2, widgets.Length);
        Assert.All(widgets, w => Assert.Equal(0.5f, w.alpha));
        Assert.All(parts, p => Assert.False(p.enabled));

        // Re-saving with zero duration from one minute ago puts the unlock point behind the clock,
        // but the button only changes once "UpdateTA" is broadcast.
        TimeActivator.Save("gift", 0, 0, DateTime.UtcNow.AddMinutes(-1));
        Messenger.Invoke("UpdateTA");
        Assert.All(widgets, w => Assert.Equal(1f, w.alpha));
        Assert.All(parts, p => Assert.True(p.enabled));
    }

    [Fact]
    public void A_key_expires_at_its_saved_time_then_clears()
    {
        var t = new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Utc);
        // A key that was never saved counts as expired.
        Assert.True(TimeActivator.IsTimeExpired("never-saved", t));

        TimeActivator.Save("k", 1, 0, t);
        // With one day from t, one second before t+24h is not expired and t+24h exactly is; once
        // that check reports expiry, even t itself reads as expired, like the never-saved key.
        Assert.False(TimeActivator.IsTimeExpired("k", t.AddHours(24).AddSeconds(-1)));
        Restart();
        Assert.True(TimeActivator.IsTimeExpired("k", t.AddHours(24)));
        Assert.True(TimeActivator.IsTimeExpired("k", t));

        // Five hours from t: t+4h is still locked and t+5h is expired.
        TimeActivator.Save("h", 0, 5, t);
        Assert.False(TimeActivator.IsTimeExpired("h", t.AddHours(4)));
        Assert.True(TimeActivator.IsTimeExpired("h", t.AddHours(5)));
    }

    [Fact]
    public void NistTime_answers_nothing_without_network()
    {
        // got starts non-null, so passing Assert.Null shows the callback actually ran and was
        // handed null.
        Application.internetReachability = NetworkReachability.NotReachable;
        DateTime? got = DateTime.MinValue;
        TimeActivator.NistTime(t => got = t);
        Assert.Null(got);
        Assert.Null(TimeActivator.NistTime());
    }
}
