/*
 * Checks the cloud save, load and clear buttons against PlayGameServices and the SafeNS store,
 * counting the clicks each button passes on to a receiver once its work is done. Make builds one
 * receiver and a button for each mode, all sharing that receiver, and keeps the last button in
 * _button. Dispose deactivates that button before the base teardown.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// Counts the OnClick messages a cloud button passes on to its MessageReceiver.
/// </summary>
public class CloudReceiver : MonoBehaviour
{
    public int Clicks;

    void OnClick()
    {
        Clicks++;
    }
}

public class CloudActionsTests : GameTest
{
    NguiCloudActions _button;
    CloudReceiver _receiver;
    /// <summary>
    /// Store under the app name that GameTest also sets as SafeNS.BaseKey.
    /// </summary>
    readonly SafeNS _store = new SafeNS(BralatraGameManager.AppName);

    NguiCloudActions Make(params NguiCloudActions.ModeEnum[] modes)
    {
        Host.Build(() =>
        {
            _receiver = new GameObject("Menu").AddComponent<CloudReceiver>();
            foreach (var mode in modes)
            {
                _button = new GameObject("Cloud" + mode).AddComponent<NguiCloudActions>();
                _button.Mode = mode;
                _button.MessageReceiver = _receiver.gameObject;
            }
        });
        // With several modes, the button returned is the one made for the last mode.
        return _button;
    }

    public override void Dispose()
    {
        _button.gameObject.SetActive(false);
        base.Dispose();
    }

    [Fact]
    public void Save_signs_in_once_and_writes_the_store_to_slot_zero()
    {
        Make(NguiCloudActions.ModeEnum.Save);
        _store.Set("attempts", 8);
        // Two clicks come before any frame runs: sign-in happens once, one click reaches the
        // receiver, and slot 0 holds the store as JSON with attempts 8; spaces are stripped
        // because of formatting.
        _button.SendMessage("OnClick");
        _button.SendMessage("OnClick");
        Host.Run(0.1f);

        Assert.True(PlayGameServices.SignedIn);
        Assert.Equal(1, _receiver.Clicks);
        Assert.Contains("\"attempts\":8", PlayGameServices.CloudSlots[0].Replace(" ", ""));
    }

    [Fact]
    public void Only_the_button_that_was_tapped_acts_on_the_sign_in_and_on_the_load()
    {
        var load = Make(NguiCloudActions.ModeEnum.Clear, NguiCloudActions.ModeEnum.Save, NguiCloudActions.ModeEnum.Load);
        _store.Set("attempts", 13);
        // Only the Save button is tapped although three buttons exist: the store keeps 13, one
        // click is forwarded and slot 0 gets the data.
        GameObject.Find("CloudSave").SendMessage("OnClick");
        Host.Run(0.1f);
        Assert.Equal((1, 13), (_receiver.Clicks, _store.Get<int>("attempts")));
        Assert.Contains("\"attempts\":13", PlayGameServices.CloudSlots[0].Replace(" ", ""));

        // Load, now signed in, forwards the second click.
        load.SendMessage("OnClick");
        Host.Run(0.1f);
        Assert.Equal(2, _receiver.Clicks);
    }

    [Fact]
    public void Load_replaces_the_local_store_with_the_cloud_slot()
    {
        Make(NguiCloudActions.ModeEnum.Load);
        // Already signed in, with a cloud slot holding only attempts, while SpeedUp 3 is saved to
        // the file locally.
        PlayGameServices.SignedIn = true;
        PlayGameServices.CloudSlots[0] = "{\"attempts\":42}";
        _store.Set("SpeedUp", 3);
        SafeNS.Save();
        _button.SendMessage("OnClick");
        _button.SendMessage("OnClick");
        Host.Run(0.1f);

        Assert.Equal(1, _receiver.Clicks);
        // After a restart the file holds just the cloud data: attempts 42, and SpeedUp reads as 0.
        Restart();
        Assert.Equal(42, _store.Get<int>("attempts"));
        Assert.Equal(0, _store.Get<int>("SpeedUp"));
    }

    [Fact]
    public void Failed_sign_in_or_empty_slot_frees_the_button()
    {
        Make(NguiCloudActions.ModeEnum.Load);
        // The first tap's sign-in fails and the second signs in but finds slot 0 empty, logged as
        // no data; neither tap forwards a click, yet the second tap is accepted.
        PlayGameServices.StandInSignInFails = true;
        _button.SendMessage("OnClick");
        Host.Run(0.1f);
        PlayGameServices.StandInSignInFails = false;
        _button.SendMessage("OnClick");
        Host.Run(0.1f);
        Assert.True(PlayGameServices.SignedIn);
        Assert.Contains("No data for key 0", Host.Log);
        Assert.Equal(0, _receiver.Clicks);
    }

    [Fact]
    public void Clear_needs_a_3s_press_then_applies_defaults()
    {
        Make(NguiCloudActions.ModeEnum.Clear);
        _store.Set("lvl_1-1_hs", 500);
        _store.Set("attempts", 1);
        // A plain click and a 2.9 s press change nothing: the high score stays and no sign-in
        // happens.
        _button.SendMessage("OnClick");
        _button.SendMessage("OnPress", true);
        Host.Run(2.9f);
        _button.SendMessage("OnPress", false);
        Host.Run(0.1f);
        Assert.Equal(500, _store.Get<int>("lvl_1-1_hs"));
        Assert.False(PlayGameServices.SignedIn);

        // A full 3 s press clears the store and forwards one click; after a restart the score key
        // reads 0 while attempts and FreezeTime hold their defaults of 10 and 3.
        _button.SendMessage("OnPress", true);
        Host.Run(3f);
        _button.SendMessage("OnPress", false);
        Host.Run(0.1f);

        Assert.Equal(1, _receiver.Clicks);
        Restart();
        Assert.Equal(0, _store.Get<int>("lvl_1-1_hs"));
        Assert.Equal(10, _store.Get<int>("attempts"));
        Assert.Equal(3, _store.Get<int>("FreezeTime"));
    }
}
