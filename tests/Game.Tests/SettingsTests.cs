/*
 * Drives three settings controls of level 2-1 with clicks and simulated frames, then checks what
 * each leaves behind in audio state, saved preferences, notifications and steering input. Each
 * test loads the level, creates and wires its controls inside Host.Build, clicks them, and reads
 * stored values back through Saved<T>.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class SettingsTests : LevelTest
{
    [Fact]
    public void Sound_and_music_buttons_switch_off_and_keep_it()
    {
        Load("2-1");
        NguiSound sound = null, music = null;
        // The two controls differ only in Mode: sound keeps its default and music targets music.
        // They share the "off" sprite so the sprite check after clicking is meaningful.
        Host.Build(() =>
        {
            sound = Fill(Make<NguiSound>("Sound"));
            music = Fill(Make<NguiSound>("Music"));
            music.Mode = NguiSound.Target.Music;
            sound.OffSprite = music.OffSprite = "off";
        });
        // These baseline checks (full listener volume, game music not muted) show that the clicks
        // below cause the change.
        Assert.Equal(1f, AudioListener.volume);
        Assert.False(Panels.MusicGame.mute);

        Click(sound);
        Click(music);
        // A single click on each control switches it off, and both the Unity listener volume and
        // NGUI's sound volume drop to zero.
        Assert.True(AudioListener.volume == 0f && NGUITools.soundVolume == 0f);
        Assert.Equal("off", sound.Sprite.spriteName);
        // Muting music covers all three music sources (menu, game and win), not only the one that
        // plays in this level.
        Assert.True(new[] { Panels.MusicMenu, Panels.MusicGame, Panels.MusicWin }.All(m => m.mute));

        Assert.False(Saved<bool>("sound") || Saved<bool>("music"));
    }

    [Fact]
    public void Notify_toggle_keeps_the_setting_and_off_stops_reminders()
    {
        Load("2-1");
        // The test starts with no stored notify choice and one attempt, so HideIfHaveAttempts has
        // an attempt count to act on.
        Store<string>("_notify", null);
        Store("attempts", 1);
        nGuiNotify notify = null;
        Host.Build(() =>
        {
            var toggle = Make<BoxCollider>("Notify").gameObject.AddComponent<UISprite>().gameObject.AddComponent<UIToggle>();
            notify = toggle.gameObject.AddComponent<nGuiNotify>();
            notify.HideIfHaveAttempts = true;
            // Without this subscription a click would flip the toggle but never reach the
            // component's setting.
            EventDelegate.Add(toggle.onChange, notify.OnValChange);
        });
        Assert.True(notify.GetComponent<UIToggle>().value);
        Assert.Equal("0 False", Look(notify));
        nGuiAttempt.SetWeekNotification();

        Click(notify);
        Assert.False(Saved<bool>("_notify"));
        nGuiAttempt.SetWeekNotification();
        nGuiAttempt.AttemptUsed();
        // With notify off, neither scheduling the weekly notification nor using an attempt adds
        // anything to the Android notification list.
        Assert.Empty(EtceteraAndroid.Notifications);

        // The object is deactivated and reactivated so its enable logic runs again. That logic
        // must restore the saved off state instead of the toggle's default on.
        notify.gameObject.SetActive(false);
        notify.gameObject.SetActive(true);
        Assert.False(notify.GetComponent<UIToggle>().value);
        Assert.Equal("1 True", Look(notify));
    }

    [Fact]
    public void Input_choice_is_saved_and_steers_by_joystick_or_calibrated_tilt()
    {
        Load("2-1");
        nGuiToggleInput toggle = null;
        Tutorials tutorial = null;
        InputSelectorComics tilt = null;
        // The tutorial animation looks up its sprite name as a resource, so "tut_01" has to be
        // registered before the scene is built.
        Host.RegisterResource("tut_01", new Texture2D(4, 4) { name = "tut_01" });
        Host.Build(() =>
        {
            Make<BralatraInputManager>("Input");
            toggle = Fill(Make<nGuiToggleInput>("InputMode"));
            tutorial = Make<UIPanel>("Tutorial", Make<UICamera>("UI")).gameObject.AddComponent<Tutorials>();
            tutorial.DoNotBlockClosingMethod = true;
            tutorial.TapLabel = Make<Transform>("Tap", tutorial).gameObject;
            var anim = Make<MeshRenderer>("Anim", tutorial).gameObject.AddComponent<nGuiTextureAnimation>();
            anim.IsTutorial = true;
            anim.SpriteNames = new[] { "tut_01" };
            anim.SpriteParamses = new[] { new nGuiTextureAnimation.SpriteParams { SpriteSize = Vector2.one } };
            tilt = Make<InputSelectorComics>("Tilt");
            tilt.CurrentTutorial = tutorial;
        });
        var input = BralatraInputManager.Instance.Input;
        // The label starts on the joystick text. One click switches it to the accelerometer text
        // and stores inputMode 0. The second click switches back, so the joystick checks below
        // apply.
        Assert.Equal(I2.Loc.ScriptLocalization.code_input_joy, toggle.Label.text);
        Click(toggle);
        Assert.Equal(I2.Loc.ScriptLocalization.code_input_acc, toggle.Label.text);
        Assert.Equal(0, Saved<int>("inputMode"));
        Click(toggle);

        // A stick value of (0, -0.5) becomes world direction (0, 0, -0.5): the stick's y axis
        // drives z, and the correction factor stays 1.
        nGuiJoystick.Input = new Vector2(0f, -0.5f);
        Host.Frame();
        Assert.Equal(new Vector3(0f, 0f, -0.5f), input.Direction);
        Assert.True(input.MagnitudeCorrection == 1f && Tutorials.IsRunning);
        // Choosing tilt stores mode 0 again and raises the magnitude correction to 1.4. The
        // running tutorial is destroyed within 0.6 s, and Unity's null check then reports it as
        // null.
        Click(tilt);
        Assert.Equal(0, Saved<int>("inputMode"));
        Assert.Equal(1.4f, input.MagnitudeCorrection);
        Host.Run(0.6f);
        Assert.True(tutorial == null && !Tutorials.IsRunning);

        // The pose (0, -0.5, -0.8) is calibrated as neutral. Tilting only x by 0.3 should give
        // direction x between 0.6 and 0.67, roughly double the raw offset, with z staying near
        // zero.
        Input.acceleration = new Vector3(0f, -0.5f, -0.8f);
        BralatraInput.StartCalibration();
        BralatraInput.Calibrate();
        BralatraInput.StopCalibration();
        Input.acceleration = new Vector3(0.3f, -0.5f, -0.8f);
        Host.Run(3f);
        Assert.InRange(input.Direction.x, 0.6f, 0.67f);
        Assert.InRange(input.Direction.z, -0.01f, 0.01f);
    }
}
