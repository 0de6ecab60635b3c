/*
 * Plays levels from SmallLevel through the game's scene flow, from start to win, time-out, game
 * over, retry and next level, checking score, stars, attempts and saves. Each test starts from
 * Fresh, which returns to launch state and applies the default saves, and Dispose runs Fresh again
 * before the base teardown. Play registers the level content and loads the level; Win walks the
 * player to the bed and waits for the win panel; Loaded waits for a level change to finish. Saves
 * reloads SafeNS on every access, so each read sees what was last saved.
 */
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;
using Xunit;

// The start's level (example/SmallLevel) played through the game's own scene flow.
public class LevelFlowTests : GameTest
{
    public LevelFlowTests()
    {
        Fresh();
    }

    // A program start: no objects, no listeners, the game's statics as at launch, the default saves.
    void Fresh()
    {
        Launch();
        BralatraSwithPanelOnLoad.ApplyDefaultSave();
    }

    public override void Dispose()
    {
        Fresh();
        base.Dispose();
    }

    /// <summary>
    /// Read on each use, since every level load can replace or clear the instance.
    /// </summary>
    static BralatraSwithPanelOnLoad H { get { return BralatraSwithPanelOnLoad.Instance; } }
    static SpecialFinish Bed { get { return UnityEngine.Object.FindObjectOfType<SpecialFinish>(); } }
    static FinishController Finish { get { return H.Win.GetComponent<FinishController>(); } }
    /// <summary>
    /// SafeNS.Load runs first, so a read sees the saved data rather than values left in memory.
    /// </summary>
    static SafeNS Saves { get { SafeNS.Load(); return new SafeNS(BralatraGameManager.AppName); } }

    static void Play(string level = SmallLevel.Name, Action content = null)
    {
        SmallLevel.Register(content);
        SmallLevel.Load(level);
    }

    /// <summary>
    /// With dawdle, the player first walks until moving has started, then dawdle seconds run so the
    /// score drains; after that it walks to the bed until the win panel opens, 3 s more pass and
    /// the log is checked for exceptions.
    /// </summary>
    static void Win(float dawdle = 0f)
    {
        Vector3 bed = Bed.transform.position;
        if (dawdle > 0f)
        {
            SmallLevel.Walk(bed, () => BralatraMovingStarted.MovingStarted, 5f);
            Host.Run(dawdle);
        }
        Assert.True(SmallLevel.Walk(bed, () => H.Win.gameObject.activeSelf, 20f));
        Host.Run(3f);
        Assert.DoesNotContain(Host.Log, l => l.StartsWith("Exception"));
    }

    static void Tap(MonoBehaviour button)
    {
        button.gameObject.SendMessage("OnClick");
    }

    static bool Loaded(string level)
    {
        // A load counts as done when the level name matches, NguiLoading has stopped and the
        // loading panel is hidden, within 10 s.
        bool loaded = Host.RunUntil(() => Application.loadedLevelName == level && !NguiLoading.StillLoading && !H.Loading.gameObject.activeSelf, 10f);
        Assert.DoesNotContain(Host.Log, l => l.StartsWith("Exception"));
        return loaded;
    }

    static void Save(string key, int value)
    {
        Saves.Set(key, value);
        // Written to the file at once, so the next Play and any Restart see the value.
        SafeNS.Save();
    }

    /// <summary>
    /// The found flag is not checked.
    /// </summary>
    static int Attempts { get { bool found; return Saves.Get<int>("attempts", out found); } }

    [Fact]
    public void Win_the_player_on_the_bed_of_its_group_finishes_it_and_the_win_panel_opens_once_it_sleeps()
    {
        bool won = false;
        // Two neutral birds, one with no model yet: they take no part in the win.
        Play(content: () =>
        {
            SmallLevel.Default();
            var bird = SmallLevel.Go("Bird", null);
            SmallLevel.Go("NeutralBird", bird.transform).AddComponent<Animator>();
            bird.AddComponent<MovableNeutral>();
            SmallLevel.Go("Bird", null).AddComponent<MovableNeutral>();
        });
        Messenger.AddListener("Win", () => won = true);
        var bed = Bed;
        var animator = UnityEngine.Object.FindObjectOfType<Animator>();
        // The finish is flagged as soon as the player reaches its bed: the bed is finished, Win
        // has been broadcast, and both the game and win panels are hidden.
        Assert.True(SmallLevel.Walk(bed.transform.position, () => BralatraGameManager.IsFinished, 10f));
        Assert.True(bed.IsFinished && won);
        Assert.False(H.Game.gameObject.activeSelf);
        Assert.False(H.Win.gameObject.activeSelf);
        // Once the animator enters the BedHrap state, Hrap plays on the next frame, and the win
        // panel opens between 1 s and 1.2 s later.
        Assert.True(Host.RunUntil(() => animator.GetCurrentAnimatorStateInfo(0).nameHash == MovablePlayer.BedHrap, 3f));
        Host.Frame();
        Assert.True(H.Hrap.isPlaying);
        Host.Run(1f);
        Assert.False(H.Win.gameObject.activeSelf);
        Host.Run(0.2f);
        Assert.True(H.Win.gameObject.activeSelf);
        Assert.DoesNotContain(Host.Log, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void Win_a_player_of_another_group_does_not_finish_the_bed()
    {
        // A blue player and a green bed: 6 s of walking to that bed finishes nothing.
        Play(content: () => { SmallLevel.Player(1, 1, MovableGroup.Blue); SmallLevel.Bed(4, 1, MovableGroup.Green); });
        var bed = Bed;
        SmallLevel.Walk(bed.transform.position, () => false, 6f);
        Assert.False(bed.IsFinished || BralatraGameManager.IsFinished);
    }

    [Fact]
    public void Score_drains_with_level_time_once_the_player_moved_and_stars_fade_below_their_thresholds()
    {
        Play();
        var root = BralatraRoot.Instance;
        var bar = H.StarProgressbar;
        // The score holds at 1000 for 3 s because the player hasn't moved yet.
        Host.Run(3f);
        Assert.Equal(1000f, root.CurrentScore);
        SmallLevel.Walk(new Vector3(0f, 0f, 1f), () => BralatraMovingStarted.MovingStarted, 5f);
        Host.Run(15f);
        // After moving, score = 1000 × (1 − LevelTime / 30); for example, 15 s of level time gives
        // 500, inside the 400 to 590 range.
        Assert.Equal(1000f * (1f - bar.LevelTime / 30f), root.CurrentScore, 1);
        Assert.InRange(root.CurrentScore, 400f, 590f);
        // Stars 1 and 2 have faded to half alpha or less, while star 3 is still full.
        Assert.True(bar.Star1Sprite.alpha <= 0.5f && bar.Star2Sprite.alpha <= 0.5f);
        Assert.Equal(1f, bar.Star3Sprite.alpha);
    }

    [Fact]
    public void Score_becomes_stars_saved_only_upward_with_the_badge_only_when_an_earlier_score_is_beaten()
    {
        // An earlier best of 500 with one star is in the saves.
        Save("lvl_2-2_hs", 500);
        Save("lvl_2-2_stars", 1);
        Play();
        Assert.Equal("500", H.HiScore.text);
        // A quick win scores 950 to 1000, giving three stars, the new high score badge and the
        // win_title_3 splash, and is saved as the new best.
        Win();
        int best = FinishController.TotalScore;
        Assert.InRange(best, 950, 1000);
        Assert.Equal(best.ToString(), Finish.ScoreLabel.text);
        Assert.Equal("Win_Star", Finish.Star3.spriteName);
        Assert.Equal(1f, Finish.NewHS.alpha);
        Assert.Equal(I2.Loc.LocalizationManager.GetTermTranslation("win_title_3"), Finish.WinSplashes.text);
        Restart();
        Assert.Equal(best, Saves.Get<int>("lvl_2-2_hs"));

        // A second play dawdles 8 s for a score of 600 to 899: two stars, no badge and
        // win_title_1, while the saved best and the three saved stars stay.
        Fresh();
        Play();
        Assert.Equal(best.ToString(), H.HiScore.text);
        Win(dawdle: 8f);
        Assert.InRange(FinishController.TotalScore, 600, 899);
        Assert.Equal("Win_Star", Finish.Star2.spriteName);
        Assert.Equal("star_off", Finish.Star3.spriteName);
        Assert.Equal(0f, Finish.NewHS.alpha);
        Assert.Equal(I2.Loc.LocalizationManager.GetTermTranslation("win_title_1"), Finish.WinSplashes.text);
        Restart();
        Assert.Equal(best, Saves.Get<int>("lvl_2-2_hs"));
        Assert.Equal(3, Saves.Get<int>("lvl_2-2_stars"));
    }

    [Fact]
    public void Time_out_after_4_s_spends_an_attempt_and_loads_the_level_again_as_a_retry()
    {
        Play();
        var root = BralatraRoot.Instance;
        SmallLevel.Walk(new Vector3(0f, 0f, 1f), () => BralatraMovingStarted.MovingStarted, 5f);
        // Within 31 s the level times out and the score falls to 0.
        Assert.True(Host.RunUntil(() => BralatraGameManager.IsGameOver, 31f));
        Assert.Equal(0f, root.CurrentScore);
        // The game panel stays for 3.9 s; by 4.1 s an attempt is spent, 10 to 9, and a retry load
        // has started.
        Host.Run(3.9f);
        Assert.True(H.Game.gameObject.activeSelf);
        Host.Run(0.2f);
        Assert.Equal(9, Attempts);
        Assert.True(NguiLoading.IsRetry);
        // The reload replaces the root, clears game over and shows the game panel again.
        Assert.True(Loaded(SmallLevel.Name));
        Assert.False(root);
        Assert.False(BralatraGameManager.IsGameOver);
        Assert.True(H.Game.gameObject.activeSelf);
    }

    [Fact]
    public void Time_out_without_attempts_opens_the_donate_panel_and_the_menu_is_next()
    {
        // With 0 attempts, the time-out opens the donate panel, sets the menu as the next level
        // with chapter 1, and the flow controller is gone.
        Save("attempts", 0);
        Play();
        SmallLevel.Walk(new Vector3(0f, 0f, 1f), () => BralatraMovingStarted.MovingStarted, 5f);
        var donate = H.Donate;
        Assert.True(Host.RunUntil(() => donate.gameObject.activeSelf, 36f));
        Assert.Equal("3dMenu", NguiLoading.LevelName);
        Assert.Equal(1, BralatraSwithPanelOnLoad.TargetChapter);
        Assert.Null(BralatraSwithPanelOnLoad.Instance);
    }

    [Fact]
    public void The_cat_ends_the_game_for_a_player_entering_its_trigger()
    {
        // Walking toward the bed enters the cat's trigger: game over comes within 5 s, one frame
        // later the cat's Do and the player's GameOver flags are set, and the bed stays
        // unfinished.
        Play(content: () => { SmallLevel.Default(); SmallLevel.Cat(2, 1); });
        var cat = UnityEngine.Object.FindObjectOfType<SpecialCat>().GetComponentInChildren<Animator>();
        Assert.True(SmallLevel.Walk(Bed.transform.position, () => BralatraGameManager.IsGameOver, 5f));
        Host.Frame();
        Assert.True(cat.GetBool("Do"));
        Assert.True(UnityEngine.Object.FindObjectOfType<MovablePlayer>().GetComponentInChildren<Animator>().GetBool("GameOver"));
        Assert.False(H.Game.gameObject.activeSelf);
        Assert.False(Bed.IsFinished);
    }

    [Fact]
    public void The_heater_burns_a_player_standing_on_it_once_it_is_lit()
    {
        // With this pulse period and phase, the player stands on the heater for 2 s unharmed and
        // then burns within the next 2 s.
        Play(content: () =>
        {
            SmallLevel.Default();
            var heater = SmallLevel.Heater(2, 1);
            heater.PulsePeriod = 3f;
            heater.InitPhase = 9f;
        });
        var player = UnityEngine.Object.FindObjectOfType<MovablePlayer>().GetComponentInChildren<Animator>();
        SmallLevel.Walk(new Vector3(2f, 0f, 1f), () => false, 2f);
        Assert.False(BralatraGameManager.IsGameOver);
        Assert.True(SmallLevel.Walk(new Vector3(2f, 0f, 1f), () => BralatraGameManager.IsGameOver, 2f));
        Assert.True(player.GetBool("Burn"));
    }

    [Fact]
    public void Next_spends_an_attempt_outside_the_free_levels_and_loads_the_next_level()
    {
        // Next from 1-4 to 1-5 keeps all 10 attempts; from 2-2 to 2-3 it spends one, leaving 9,
        // and 2-3 is shown as the level number.
        Play("1-4");
        Win();
        Tap(H.Win.GetComponentInChildren<BralatraNext>());
        Assert.True(Loaded("1-5"));
        Assert.Equal(10, Attempts);

        Fresh();
        Play("2-2");
        Win();
        Tap(H.Win.GetComponentInChildren<BralatraNext>());
        Assert.True(Loaded("2-3"));
        Assert.Equal(9, Attempts);
        Assert.Equal("2-3", H.LevelNum.text);
    }

    [Fact]
    public void Next_at_the_last_runner_level_shows_the_chapter_end_comics_once_then_goes_to_the_menu()
    {
        // Run 0's Next shows the chapter-end comics and run 1's shows the loading panel; both runs
        // target chapter 3 of the menu with the next chapter unlocked.
        for (int run = 0; run < 2; run++)
        {
            Fresh();
            Play("r2-3");
            Win();
            var comics = H.ChapterEndComics[1].gameObject;
            var loading = H.Loading.gameObject;
            Tap(H.Win.GetComponentInChildren<BralatraNext>());
            Assert.Equal(run == 0, comics.activeSelf);
            Assert.Equal(run == 1, loading.activeSelf);
            Assert.Equal(3, BralatraSwithPanelOnLoad.TargetChapter);
            Assert.True(BralatraSwithPanelOnLoad.UnclockNextChapter);
            Assert.Equal("3dMenu", NguiLoading.LevelName);
        }
    }

    [Fact]
    public void Retry_spends_an_attempt_and_reloads_and_with_none_both_buttons_open_the_donate_panel()
    {
        // Retry from the win panel spends an attempt, leaving 9, and reloads the level with the
        // game panel shown.
        Play();
        Win();
        Tap(H.Win.GetComponentInChildren<BralatraRetry>());
        Assert.True(Loaded(SmallLevel.Name));
        Assert.Equal(9, Attempts);
        Assert.True(H.Game.gameObject.activeSelf);

        // With 0 attempts, Retry and Next, each tapped on a reopened win panel, open the donate
        // panel and hide the win panel; a second later the level is unchanged and attempts are
        // still 0.
        Save("attempts", 0);
        Win();
        foreach (MonoBehaviour button in new MonoBehaviour[] { H.Win.GetComponentInChildren<BralatraRetry>(), H.Win.GetComponentInChildren<BralatraNext>() })
        {
            NGUITools.SetActive(H.Win.gameObject, true);
            Tap(button);
            Assert.True(H.Donate.gameObject.activeSelf);
            Assert.False(H.Win.gameObject.activeSelf);
            NGUITools.SetActive(H.Donate.gameObject, false);
        }
        Host.Run(1f);
        Assert.Equal(SmallLevel.Name, Application.loadedLevelName);
        Assert.Equal(0, Attempts);
    }
}
