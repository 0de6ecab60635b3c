/*
 * Checks that play events advance achievements: a teleport jump, a bear bonus pickup, a burn game
 * over, distance walked, chapter clears with three stars, the awards button, and reveals after
 * Facebook sign-in. Each test sets the sign-in state and builds its objects inside a Level
 * callback. It then fires triggers, moves the player, runs frames or toggles panels, and reads
 * step counts through Steps. Player and Cell assemble the player hierarchy and the grid cells
 * those events act on.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class AchievementTests : PluginTest
{
    /// <summary>
    /// Reads straight from the PlayGameServices table, the same table the Facebook test writes into
    /// directly.
    /// </summary>
    static int Steps(string id)
    {
        return PlayGameServices.Achievements[id].completedSteps;
    }

    /// <summary>
    /// Makes a BralatraGameManager object first, then a player with a Rigidbody, a Fire child
    /// holding a Flame particle emitter, and a PlayerBody child with the Animator and the
    /// BoxCollider that the trigger tests pass to OnTriggerEnter.
    /// </summary>
    static MovablePlayer Player()
    {
        new GameObject("Manager").AddComponent<BralatraGameManager>();
        var p = new GameObject("Player").AddComponent<MovablePlayer>();
        p.gameObject.AddComponent<Rigidbody>();
        Child<ParticleEmitter>(Child<Transform>(p.transform, "Fire"), "Flame");
        Child<Animator>(p.transform, "PlayerBody").gameObject.AddComponent<BoxCollider>();
        return p;
    }

    /// <summary>
    /// Special is set only when the component is a BralatraSpecial; a plain Transform, as the bear
    /// cell passes, gets parented but leaves Special null.
    /// </summary>
    static Transform Cell(float x, Component special)
    {
        var cell = new GameObject("Cell").AddComponent<BralatraCell>();
        special.transform.parent = cell.transform;
        cell.Special = special as BralatraSpecial;
        cell.transform.position = new Vector3(x, 0, 0);
        return cell.transform;
    }

    [Fact]
    public void Achievements_teleport_distance_bears_and_game_over_are_kept()
    {
        PlayGameServices.SignedIn = true;
        MovablePlayer p = null;
        SpecialTeleport tp = null;
        ScoreAdder bear = null;
        Level("1-2", () =>
        {
            p = Player();
            // The teleports sit at x = 0 and x = 7.9, and entering the first is expected to add 7
            // steps for that 7.9-unit gap.
            Cell(0, tp = new GameObject("TpA").AddComponent<SpecialTeleport>());
            Cell(7.9f, new GameObject("TpB").AddComponent<SpecialTeleport>());
            var b = Child<MeshRenderer>(new GameObject("Bonus").transform, "Bear").gameObject;
            // The Bonus parent, not the bear, goes into the cell, so that cell's Special stays
            // null.
            Cell(2, b.transform.parent);
            b.AddComponent<BoxCollider>();
            bear = b.AddComponent<ScoreAdder>();
        });
        // This finds PlayerBody's BoxCollider, the only collider Player adds.
        var body = p.GetComponentInChildren<Collider>();
        tp.SendMessage("OnTriggerEnter", body);
        Assert.Equal(7, Steps("ACHIEVEMENT_ID_TELEPORT_1"));
        bear.SendMessage("OnTriggerEnter", body);
        Assert.Equal(1, Steps("YOUR_ACHIEVEMENT_ID"));
        p.GameOverBurn();
        Assert.Equal(1, Steps("ACHIEVEMENT_ID_GAME_OVER"));
        // A logged exception anywhere fails the test even when every step count matched.
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception:"));
    }

    [Fact]
    public void Achievements_steps_walked_count_each_whole_unit_moved()
    {
        // Tutorials.IsRunning is set as well; the level adds a BralatraRoot and a progress bar
        // whose unset fields Fill gives child widgets.
        PlayGameServices.SignedIn = Tutorials.IsRunning = true;
        MovablePlayer p = null;
        Level("1-2", () =>
        {
            new GameObject("Root").AddComponent<BralatraRoot>();
            p = Player();
            var bar = new GameObject("Bar");
            bar.AddComponent<UISlider>();
            Fill(bar.AddComponent<nGuiProgressbar>());
        });
        // Five 0.3 moves along x total 1.5 units, with a frame after each, and the test expects 1
        // step, so only whole units count.
        for (int i = 0; i < 5; i++)
        {
            p.AnimatorTransform.position += new Vector3(0.3f, 0, 0);
            Host.Frame();
        }
        Assert.Equal(1, Steps("CgkIqPvoi4YZEAIQBQ"));
        // A 0.6 move along z brings the total to 2.1 units, and the other achievement is then
        // expected at 2 steps.
        p.AnimatorTransform.position += new Vector3(0, 0, 0.6f);
        Host.Frame();
        Assert.Equal(2, Steps("CgkIqPvoi4YZEAIQCA"));
    }

    [Fact]
    public void Achievements_chapter_unlocks_only_when_every_level_has_three_stars()
    {
        PlayGameServices.SignedIn = true;
        // Level 1-1 is saved with three stars and 1-2 with two before the level loads, so chapter
        // 1 is not yet complete.
        Saves().Set("lvl_1-1_stars", 3);
        Saves().Set("lvl_1-2_stars", 2);
        SafeNS.Save();
        FinishController f = null;
        Level("1-2", () =>
        {
            new GameObject("Root").AddComponent<BralatraRoot>();
            f = Fill(Panel("Win", false).gameObject.AddComponent<FinishController>());
        });
        // Activating the Win panel object drives the check; it is turned off and on again after
        // the new save so the second check sees three stars on both levels.
        f.gameObject.SetActive(true);
        Assert.Equal(0, Steps("ACHIEVEMENT_ID_CHAPTER_1"));
        f.gameObject.SetActive(false);
        Saves().Set("lvl_1-2_stars", 3);
        SafeNS.Save();
        f.gameObject.SetActive(true);
        Assert.Equal(1, Steps("ACHIEVEMENT_ID_CHAPTER_1"));
    }

    [Fact]
    public void Achievements_chapter_unlocks_on_the_clear_that_gives_its_last_three_stars()
    {
        PlayGameServices.SignedIn = true;
        Saves().Set("lvl_1-1_stars", 3);
        SafeNS.Save();
        FinishController f = null;
        Level("1-2", () =>
        {
            // Only 1-1 has saved stars, and a CurrentScore of 1000 is expected to earn three stars
            // for 1-2 on this clear, completing chapter 1 in the same activation.
            new GameObject("Root").AddComponent<BralatraRoot>().CurrentScore = 1000f;
            f = Fill(Panel("Win", false).gameObject.AddComponent<FinishController>());
        });
        f.gameObject.SetActive(true);
        Assert.Equal(3, StarsProgress.GetStarsForLevel(1, 2));
        Assert.Equal(1, Steps("ACHIEVEMENT_ID_CHAPTER_1"));
    }

    [Fact]
    public void ShowAwards_signs_in_first_when_needed_then_opens_the_achievements()
    {
        BralatraShowAwards b = null;
        Host.Build(() => b = new GameObject("Awards").AddComponent<BralatraShowAwards>());
        // No sign-in is set, so the first click is expected to open nothing until a frame runs;
        // the second click opens the achievements at once.
        b.SendMessage("OnClick");
        Assert.Equal(0, PlayGameServices.AchievementsShown);
        Host.Frame();
        Assert.Equal(1, PlayGameServices.AchievementsShown);
        b.SendMessage("OnClick");
        Assert.Equal(2, PlayGameServices.AchievementsShown);
    }

    [Fact]
    public void Facebook_after_sign_in_reveals_the_next_achievement_of_each_completed_one()
    {
        // Steps of 100 on ID_1 and 1 on ID_6 are expected to count as complete and 499 on ID_2
        // not, so only ID_2 and ID_7, the next after each complete one, end up revealed.
        var a = PlayGameServices.Achievements;
        a["YOUR_ACHIEVEMENT_ID_1"].completedSteps = 100;
        a["YOUR_ACHIEVEMENT_ID_2"].completedSteps = 499;
        a["YOUR_ACHIEVEMENT_ID_6"].completedSteps = 1;
        Level("3dMenu", () => Fill(new GameObject("Facebook").AddComponent<BralatraFacebook>()));
        Host.Frame();
        Assert.Equal("YOUR_ACHIEVEMENT_ID_2 YOUR_ACHIEVEMENT_ID_7", string.Join(" ", a.Values.Where(m => m.revealed).Select(m => m.achievementId)));
    }
}
