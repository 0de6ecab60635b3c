using System.Linq;
using UnityEngine;
using Xunit;

public class BonusTests : LevelTest
{
    UIPanel _game;

    NguiBonusButton Button(Bonus.BonusType type, bool tutorial = false)
    {
        if (_game == null) _game = Make<UIPanel>("GamePanel", Make<UICamera>("UI"));
        var b = Make<UISprite>(type + (tutorial ? "Tutorial" : "")).gameObject.AddComponent<NguiBonusButton>();
        b.transform.parent = _game.transform;
        b.gameObject.AddComponent<BoxCollider>();
        b.BonusType = type;
        b.IsInTutorial = tutorial;
        b.Label = Make<UILabel>("Count", b);
        b.Plus = Make<UISprite>("Plus", b);
        return b;
    }

    static BralatraGameManager Manager()
    {
        Make<BralatraRoot>("Root");
        return Make<BralatraGameManager>("GameManager");
    }

    [Fact]
    public void Freeze_spends_one_and_stops_the_level_timer_for_ten_seconds()
    {
        Load("2-1");
        NguiBonusButton button = null;
        nGuiProgressbar bar = null;
        Host.Build(() =>
        {
            Manager();
            bar = Make<UISlider>("Timer").gameObject.AddComponent<nGuiProgressbar>();
            bar.Star1Sprite = Make<UISprite>("S1", bar); bar.Star2Sprite = Make<UISprite>("S2", bar);
            bar.Star3Sprite = Make<UISprite>("S3", bar); bar.EnemySprite = Make<UISprite>("E", bar);
            bar.PlayerSprite = Make<UISprite>("P", bar); bar.ForeSprite = Make<UISprite>("F", bar);
            bar.Frozen = Make<UISprite>("Frozen", bar); bar.Alarm = Make<UISprite>("Alarm", bar);
            bar.AlarmAudioSource = Make<AudioSource>("AlarmSound", bar);
            button = Button(Bonus.BonusType.FreezeTime);
        });
        Host.Frame();
        BralatraMovingStarted.MovingStarted = true;
        Assert.Equal("3", button.Label.text);

        Click(button);
        Assert.Equal("2", button.Label.text);
        Assert.Equal(2, Saved<int>("FreezeTime"));
        Host.Run(5f);
        Assert.Equal(0f, bar.LevelTime);
        Assert.InRange(bar.Frozen.alpha, 0.45f, 0.55f);
        Assert.Equal(0.5f, button.GetComponent<UIWidget>().alpha);
        Assert.False(button.GetComponent<Collider>().enabled);

        Host.Run(5.5f);
        Assert.Equal(0f, bar.Frozen.alpha);
        Assert.InRange(bar.LevelTime, 0.1f, 0.6f);
        Assert.Equal(1f, button.GetComponent<UIWidget>().alpha);
        Assert.True(button.GetComponent<Collider>().enabled);
    }

    [Fact]
    public void SpeedUp_doubles_the_players_speed_with_fire_for_ten_seconds()
    {
        Load("2-1");
        NguiBonusButton button = null;
        MovablePlayer player = null;
        ParticleEmitter fire = null;
        Host.Build(() =>
        {
            Manager();
            Make<BralatraInputManager>("Input");
            player = Make<MovablePlayer>("Player");
            Make<Animator>("Body", player).gameObject.AddComponent<Rigidbody>();
            fire = Make<ParticleEmitter>("Flame", Make<Transform>("Fire", player, false));
            button = Button(Bonus.BonusType.SpeedUp);
        });
        Host.Frame();
        Assert.Equal(1f, player.Speed);

        Click(button);
        Host.Frame();
        Assert.Equal(2f, player.Speed);
        Assert.True(fire.transform.parent.gameObject.activeSelf && fire.emit);
        Assert.Equal(0.5f, button.GetComponent<UIWidget>().alpha);
        Host.Run(10f);
        Assert.Equal(1f, player.Speed);
        Assert.False(fire.emit);
        Assert.Equal(1f, button.GetComponent<UIWidget>().alpha);
        Assert.Equal(2, Saved<int>("SpeedUp"));
    }

    static void FootStep(string color)
    {
        var print = Make<MeshRenderer>("Print", Make<Transform>("FootStep" + color));
        print.gameObject.AddComponent<Step>();
        Host.RegisterResource("Pathway/FootStep" + color, print.transform.parent.gameObject);
    }

    [Fact]
    public void ShowPath_lays_fading_footsteps_along_each_path()
    {
        Load("2-1");
        FootStep("Red");
        FootStep("Blue");
        NguiBonusButton button = null;
        Host.Build(() =>
        {
            Manager().Path = new[]
            {
                new BralatraGameManager.Jag { Color = MovableGroup.Red, Vector3S = new[] { Vector3.zero, Vector3.right, 2 * Vector3.right } },
                new BralatraGameManager.Jag { Color = MovableGroup.Blue, Vector3S = new[] { Vector3.forward, 2 * Vector3.forward } },
            };
            button = Button(Bonus.BonusType.ShowPath);
        });
        Host.Frame();
        Click(button);
        Assert.Equal(2, Object.FindObjectsOfType<Step>().Length);
        Host.Run(0.3f);
        Assert.Equal(4, Object.FindObjectsOfType<Step>().Length);
        Assert.Equal(0.5f, button.GetComponent<UIWidget>().alpha);
        Host.Run(0.35f);
        var steps = Object.FindObjectsOfType<Step>();
        Assert.Equal(5, steps.Length);
        Assert.Contains(steps, s => (s.transform.position - 2 * Vector3.right).magnitude < 0.1f);
        Assert.Equal(1f, button.GetComponent<UIWidget>().alpha);
        Assert.Equal(2, Saved<int>("ShowPath"));

        Host.Run(1.5f);
        Assert.InRange(steps[0].renderer.material.color.a, 0.2f, 0.8f);
        Host.Run(2f);
        Assert.Empty(Object.FindObjectsOfType<Step>());
    }

    [Fact]
    public void Tutorial_button_launches_empty_opens_donate_runner_hides()
    {
        Load("2-1");
        NguiBonusButton tutorial = null, button = null;
        BralatraGenericDonate donate = null;
        Host.Build(() =>
        {
            tutorial = Button(Bonus.BonusType.FreezeTime, true);
            button = Button(Bonus.BonusType.FreezeTime);
            donate = Make<UIPanel>("Donate", _game.transform.parent, false).gameObject.AddComponent<BralatraGenericDonate>();
            donate.TitleLabel = Make<UILabel>("Title", donate); donate.DescriptionLabel = Make<UILabel>("Text", donate);
            donate.IconSprite = Make<UISprite>("Icon", donate); donate.ButtonLabel = Make<UILabel>("Price", donate);
            donate.Button = Make<BoxCollider>("Buy", donate).gameObject; donate.Button.AddComponent<UISprite>();
            donate.WaitWidget = Make<UISprite>("Wait", donate); donate.NoConnectionWidget = Make<UISprite>("Offline", donate);
        });
        Store("FreezeTime", 1);
        button.gameObject.SetActive(false);
        button.gameObject.SetActive(true);
        Click(tutorial);
        Assert.Equal(10f, nGuiProgressbar.FreezeTime);
        Assert.Equal(0, Saved<int>("FreezeTime"));

        nGuiProgressbar.FreezeTime = 0;
        Click(button);
        Assert.True(donate.gameObject.activeSelf);
        Assert.False(_game.gameObject.activeSelf);
        Assert.Equal(I2.Loc.ScriptLocalization.code_bonus_freeze, donate.TitleLabel.text);
        Assert.Equal(0f, nGuiProgressbar.FreezeTime);

        Load("r2-2");
        _game = null;
        Host.Build(() => button = Button(Bonus.BonusType.SpeedUp));
        Assert.Equal(0f, button.GetComponent<UIWidget>().alpha);
    }
}
