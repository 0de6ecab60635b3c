/*
 * Drives the bonus buttons and the lamp hint inside a loaded level, checking their effects on
 * timers, player speed, footsteps, saved counts and donate panels. Each test loads a level, builds
 * its objects inside Host.Build, then clicks and runs time before asserting. Button creates one
 * game panel on first use and keeps it in _game, so every button built later in the test hangs
 * under it. A test that loads a second level must set _game to null so a new panel is made.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class BonusTests : LevelTest
{
    /// <summary>
    /// Parent panel shared by all buttons in a test; it is made on the first Button call and
    /// cleared by hand after a level reload.
    /// </summary>
    UIPanel _game;

    NguiBonusButton Button(Bonus.BonusType type, bool tutorial = false)
    {
        // The panel and its UI camera are made only once, so several buttons in one test share
        // them.
        if (_game == null) _game = Make<UIPanel>("GamePanel", Make<UICamera>("UI"));
        // The button object carries a BoxCollider, a UISprite and the NguiBonusButton; type + ""
        // names it after the enum value.
        var b = Make<BoxCollider>(type + "", _game).gameObject.AddComponent<UISprite>().gameObject.AddComponent<NguiBonusButton>();
        b.BonusType = type;
        b.IsInTutorial = tutorial;
        return Fill(b);
    }

    static BralatraGameManager Manager()
    {
        Make<BralatraRoot>("Root");
        return Make<BralatraGameManager>("GameManager");
    }

    /// <summary>
    /// Counts the footsteps present in the scene, used to watch ShowPath lay them and remove them.
    /// </summary>
    static int Steps() { return Object.FindObjectsOfType<Step>().Length; }

    [Fact]
    public void Freeze_stops_the_level_timer_and_SpeedUp_doubles_speed_of_both_players_for_ten_seconds()
    {
        Load("2-1");
        NguiBonusButton freeze = null, speed = null;
        nGuiProgressbar bar = null;
        MovablePlayer player = null;
        ParticleEmitter fire = null;
        Host.Build(() =>
        {
            Manager();
            Make<BralatraInputManager>("Input");
            bar = Fill(Make<UISlider>("Timer").gameObject.AddComponent<nGuiProgressbar>());
            // Two players are built, but only the last player and its flame emitter stay in the
            // locals used by the asserts.
            for (int i = 0; i < 2; i++)
            {
                player = Make<MovablePlayer>("Player");
                Make<Animator>("Body", player).gameObject.AddComponent<Rigidbody>();
                fire = Make<ParticleEmitter>("Flame", Make<Transform>("Fire", player, false));
            }
            freeze = Button(Bonus.BonusType.FreezeTime);
            speed = Button(Bonus.BonusType.SpeedUp);
        });
        Host.Frame();
        BralatraMovingStarted.MovingStarted = true;
        // The freeze button starts out showing a count of 3.
        Assert.Equal("3", freeze.Label.text);

        Click(freeze);
        Click(speed);
        // One click on each button spends one from its saved count, so both drop from 3 to 2 and
        // the label follows.
        Assert.Equal("2 2 2", freeze.Label.text + " " + Saved<int>("FreezeTime") + " " + Saved<int>("SpeedUp"));
        // Halfway through the ten seconds the player runs at speed 2 with its fire shown and
        // emitting, the level timer stays at 0 and the frozen overlay is at half alpha.
        Host.Run(5f);
        Assert.True(player.Speed == 2f && fire.transform.parent.gameObject.activeSelf && fire.emit);
        Assert.Equal("0 0.5", bar.LevelTime + " " + bar.Frozen.alpha.ToString("0.0"));
        // Look gives "0.5 False" for both buttons while their bonus runs and "1 True" once it has
        // ended.
        Assert.Equal("0.5 False0.5 False", Look(freeze) + Look(speed));

        // 5 + 5.5 = 10.5 s is past the ten seconds, so speed is back to 1, the fire stops, the
        // overlay clears and the timer has run only for the last half second, hence the 0.1 to 0.6
        // range.
        Host.Run(5.5f);
        Assert.False(player.Speed != 1f || fire.emit);
        Assert.Equal(0f, bar.Frozen.alpha);
        Assert.InRange(bar.LevelTime, 0.1f, 0.6f);
        Assert.Equal("1 True1 True", Look(freeze) + Look(speed));
    }

    [Fact]
    public void ShowPath_lays_fading_footsteps_along_each_path()
    {
        Load("2-1");
        NguiBonusButton button = null;
        Host.Build(() =>
        {
            foreach (var color in new[] { "Red", "Blue" })
            {
                var print = Make<MeshRenderer>("Print", Make<Transform>("FootStep" + color)).gameObject.AddComponent<Step>();
                // Each colour's footstep object is registered under the Pathway resource name,
                // with the Step on its Print child.
                Host.RegisterResource("Pathway/FootStep" + color, print.transform.parent.gameObject);
            }
            // The red path has three points along x and the blue path two along z, five footsteps
            // in all.
            Manager().Path = new[]
            {
                new BralatraGameManager.Jag { Color = MovableGroup.Red, Vector3S = new[] { Vector3.zero, Vector3.right, 2 * Vector3.right } },
                new BralatraGameManager.Jag { Color = MovableGroup.Blue, Vector3S = new[] { Vector3.forward, 2 * Vector3.forward } },
            };
            button = Button(Bonus.BonusType.ShowPath);
        });
        Click(button);
        // A click lays the first footstep of each path at once, giving 2.
        Assert.Equal(2, Steps());
        Host.Run(0.3f);
        // By 0.3 s each path has its second step, giving 4.
        Assert.Equal("4 0.5 False", Steps() + " " + Look(button));
        Host.Run(0.35f);
        var steps = Object.FindObjectsOfType<Step>();
        // By 0.65 s the red path's third point at x = 2 has its step, giving 5; the button is back
        // to "1 True" and the saved ShowPath count has dropped to 2.
        Assert.Contains(steps, s => (s.transform.position - 2 * Vector3.right).magnitude < 0.1f);
        Assert.Equal("5 1 True 2", steps.Length + " " + Look(button) + " " + Saved<int>("ShowPath"));

        Host.Run(1.5f);
        // The steps fade: about 2.15 s after the click the first step's alpha is between full and
        // gone.
        Assert.InRange(steps[0].renderer.material.color.a, 0.2f, 0.8f);
        Host.Run(2f);
        // By about 4.15 s every step has been removed.
        Assert.Equal(0, Steps());

        // A second click followed by a level-loaded call still leaves the button at "1 True" half
        // a second later.
        Click(button);
        button.OnLevelLoaded();
        Host.Run(0.5f);
        Assert.Equal("1 True", Look(button));
    }

    [Fact]
    public void Tutorial_button_launches_empty_opens_donate_runner_hides()
    {
        Load("2-1");
        // One FreezeTime bonus is stored for the tutorial button to spend.
        Store("FreezeTime", 1);
        NguiBonusButton tutorial = null, button = null;
        BralatraGenericDonate donate = null;
        Host.Build(() =>
        {
            tutorial = Button(Bonus.BonusType.FreezeTime, true);
            button = Button(Bonus.BonusType.FreezeTime);
            donate = Fill(Make<UIPanel>("Donate", _game.transform.parent, false).gameObject.AddComponent<BralatraGenericDonate>());
        });
        // The tutorial button starts a ten second freeze and spends the stored bonus, leaving 0.
        Click(tutorial);
        Assert.Equal(10f, nGuiProgressbar.FreezeTime);
        Assert.Equal(0, Saved<int>("FreezeTime"));

        // Reset so the next assert shows that the plain button starts no freeze of its own.
        nGuiProgressbar.FreezeTime = 0;
        // With none left, the plain button opens the donate panel titled with the freeze term and
        // hides the game panel instead of freezing.
        Click(button);
        Assert.True(donate.gameObject.activeSelf && !_game.gameObject.activeSelf);
        Assert.Equal(I2.Loc.ScriptLocalization.code_bonus_freeze, donate.TitleLabel.text);
        Assert.Equal(0f, nGuiProgressbar.FreezeTime);

        Load("r2-2");
        // The old panel belongs to the previous level, so it is cleared and Button makes a new
        // one.
        _game = null;
        Host.Build(() => button = Button(Bonus.BonusType.SpeedUp));
        // On level r2-2 a new SpeedUp button is built with zero alpha.
        Assert.Equal(0f, button.GetComponent<UIWidget>().alpha);
    }

    [Fact]
    public void Lamp_click_spends_one_and_with_none_pauses_and_opens_donate()
    {
        Load("2-1");
        // One stored lamp is shown by both the idea label and the window's count.
        Store("lamps", 1);
        BralatraIdea idea = null;
        BralatraIdeaWindow window = null;
        Host.Build(() =>
        {
            idea = Fill(Make<BralatraIdea>("Idea"));
            // The pause and donate panels start inactive, and the pause button's switch points at
            // the pause panel.
            idea.PausePanel = Make<UIPanel>("Pause", null, false);
            idea.PauseButton = Make<NGUISwitchMenu>("PauseButton").gameObject;
            idea.PauseButton.GetComponent<NGUISwitchMenu>().nextPanelObject = idea.PausePanel.gameObject;
            idea.DonatePanel = Make<UIPanel>("DonatePanel", null, false);
            idea.Donate = Make<BralatraDonate>("Donate", null, false);
            window = Fill(Make<BralatraIdeaWindow>("Lamps"));
        });
        Assert.Equal("1 1", idea.Label.text + " " + window.StarsCount.text);

        // A click spends the lamp; once LampsAdded is invoked, both labels and the saved value
        // read 0.
        Click(idea);
        Messenger.Invoke("LampsAdded");
        Assert.Equal("0 0 0", idea.Label.text + " " + window.StarsCount.text + " " + Saved<int>("lamps"));

        // With no lamps left, a click opens both the pause and the donate panels, and the donate
        // panel keeps the pause panel as its LastPanel.
        Click(idea);
        Assert.True(idea.PausePanel.gameObject.activeSelf && idea.DonatePanel.gameObject.activeSelf);
        Assert.Same(idea.PausePanel, idea.Donate.LastPanel);
    }
}
