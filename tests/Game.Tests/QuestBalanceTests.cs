/*
 * Drives the BralatraQuestBalance tilt mini-game through simulated frames. The constructor assigns
 * every field the component reads to fresh scene objects and fixes the tilt and the random seed.
 * Each test then sends the component messages and advances time with Host.Run. The tests cover
 * sharing, winning, the rewards, the moving target, losing and ball movement.
 */
using UnityEngine;
using Xunit;

public class QuestBalanceTests : GameTest
{
    /// <summary>
    /// _quest is the component under test. _last is the panel it returns to, which the tests expect
    /// to be active again once the quest closes.
    /// </summary>
    BralatraQuestBalance _quest;
    UIPanel _last;

    public QuestBalanceTests()
    {
        // This baseline tilt acts as the rest position: while it is unchanged, the ball test
        // expects the ball to move less than 0.5 in a second.
        Input.acceleration = new Vector3(0.1f, 0.1f, -0.99f);
        // A fixed seed makes UnityEngine.Random draw the same sequence on every run.
        Random.seed = 3;
        // Every field is assigned inside the single Host.Build callback, so all of them are set
        // before Host.Frame runs the first frame.
        Host.Build(() =>
        {
            var go = new GameObject("Quest");
            var q = _quest = go.AddComponent<BralatraQuestBalance>();
            q.ThisPanel = go.AddComponent<UIPanel>();
            q.LastPanel = _last = new GameObject("Menu").AddComponent<UIPanel>();
            q.Area = new Vector2(220, 150);
            q.Speed = 100f;
            q.Target = new GameObject("Target").AddComponent<UISprite>().transform;
            q.Ball = new GameObject("Ball").AddComponent<UISprite>().transform;
            q.FilledSprite = new GameObject("Fill").AddComponent<UISprite>();
            q.TitleLabel = new GameObject("Title").AddComponent<UILabel>();
            q.Lose = new GameObject("Lose");
            q.Win = new GameObject("Win");
            q.Child = new GameObject("Child");
            q.Intro = new GameObject("Intro");
            q.Widgets = new UIWidget[] { q.TitleLabel };
            q.Cols = new Collider[] { new GameObject("Start").AddComponent<BoxCollider>() };
        });
        Host.Frame();
    }

    public override void Dispose()
    {
        _quest.gameObject.SetActive(false);
        base.Dispose();
    }

    [Fact]
    public void Holding_the_ball_wins_after_the_time_shares_shorten()
    {
        // Sets a valid Facebook session and a Twitter user so both share messages can be sent.
        // Afterwards the title must read 10 seconds and the "fbShare" timer must not yet be
        // expired.
        Facebook.StandIn.SessionValid = true;
        Facebook.StandIn.Me = new FacebookUser { Id = "7", Name = "Ann" };
        TwitterAndroid.StandIn.User = "ann";
        _quest.SendMessage("ShareTwitter");
        _quest.SendMessage("Share");
        Host.Run(0.1f);
        Assert.Equal("Hold the ball for 10 seconds", _quest.TitleLabel.text);
        Assert.False(TimeActivator.IsTimeExpired("fbShare"));

        // Begin must disable the start collider. The win must appear after more than 9.5 s and by
        // 10.5 s, which matches the 10 seconds in the title.
        _quest.SendMessage("Begin");
        Assert.False(_quest.Cols[0].enabled);
        Host.Run(9.5f);
        Assert.False(_quest.Win.activeSelf);
        Host.Run(1f);
        Assert.True(_quest.Win.activeSelf);
        Assert.False(_quest.Child.activeSelf);
        Assert.Equal(1f, _quest.FilledSprite.fillAmount, 2);

        // Each reward message closes the quest. Showing ThisPanel again lets the next reward reach
        // an active panel.
        foreach (var reward in new[] { "RewardAttempt", "RewardPath", "RewardIcebomb", "RewardSpeedup" })
        {
            _quest.SendMessage(reward);
            Assert.False(_quest.gameObject.activeSelf);
            _quest.ThisPanel.Show();
        }
        Assert.True(_last.gameObject.activeSelf);
        // Reloads the SafeNS store, then checks 5 attempts and one of each booster.
        SafeNS.Load();
        var ns = new SafeNS(BralatraGameManager.AppName);
        Assert.Equal(5, ns.Get<int>("attempts"));
        Assert.All(new[] { "ShowPath", "FreezeTime", "SpeedUp" }, k => Assert.Equal(1, ns.Get<int>(k)));
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception:"));
    }

    [Fact]
    public void Target_shrinks_and_speeds_up_and_leaving_it_loses_and_closes_in_5s()
    {
        // One frame after Begin, the target's position is sampled as the origin for both distance
        // checks.
        _quest.SendMessage("Begin");
        Host.Frame();
        var start = _quest.Target.localPosition;
        Host.Run(5f);
        var early = (_quest.Target.localPosition - start).magnitude;
        Host.Run(10f);
        // After 15 s the target is at scale 0.8, and it has moved more than four times as far as
        // it did in the first 5 s.
        Assert.Equal(0.8f, _quest.Target.localScale.x, 2);
        Assert.True((_quest.Target.localPosition - start).magnitude > 4 * early);

        // Raising tilt x from 0.1 to 0.4 must lose within 2 s, reset the target scale to 1 and
        // hide Child.
        Input.acceleration = new Vector3(0.4f, 0.1f, -0.99f);
        Assert.True(Host.RunUntil(() => _quest.Lose.activeSelf, 2f));
        Assert.Equal(1f, _quest.Target.localScale.x);
        Assert.False(_quest.Child.activeSelf);
        // The quest is still open at 4.8 s and closed by 5.1 s, with the menu panel shown again.
        Host.Run(4.8f);
        Assert.True(_quest.gameObject.activeSelf);
        Host.Run(0.3f);
        Assert.False(_quest.gameObject.activeSelf);
        Assert.True(_last.gameObject.activeSelf);
    }

    [Fact]
    public void Ball_follows_calibrated_tilt_inside_the_field()
    {
        var ball = _quest.Ball.localPosition;
        Host.Run(1f);
        Assert.True((_quest.Ball.localPosition - ball).magnitude < 0.5f);

        // Raising tilt y from 0.1 to 0.3 must lift the ball by more than 10 units in 0.5 s while x
        // stays equal to 0 decimal places.
        Input.acceleration = new Vector3(0.1f, 0.3f, -0.99f);
        Host.Run(0.5f);
        Assert.True(_quest.Ball.localPosition.y > ball.y + 10f);
        Assert.Equal(ball.x, _quest.Ball.localPosition.x, 0);

        Input.acceleration = new Vector3(-0.5f, 0.1f, -0.99f);
        Host.Run(10f);
        // After 10 s at tilt x -0.5, the ball's x minus 36 and 11 must fall between -220 and -215,
        // just inside Area's x of 220.
        Assert.InRange(_quest.Ball.localPosition.x - 36f - 11f, -220f, -215f);
    }
}
