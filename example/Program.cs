/*
 * Sets up a saves folder, builds the small level and drives one scripted play-through from start
 * to win screen, printing what it sees. Control passes from SmallLevel (register, load, walk) to
 * Host's frame loop, which runs the game until each condition holds or a time limit ends. A "Win"
 * listener records the time of the win message. Program then waits for the win panel's score and
 * stars and reads the stored high score and stars back through PlayerPrefs and SafeNS.
 */
using System;
using System.IO;
using UnityEngine;

// The start: hosts one small level (SmallLevel), steers the player to its bed and prints what the game did.
// Saves go to the folder given as the first argument, else $UNITY_PLAYERPREFS_DIR, else ./saves.
public static class Program
{
    public static void Main(string[] args)
    {
        // The ternary binds looser than ??, so a first argument wins, then the variable, then
        // "saves".
        string saves = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS_DIR") ?? "saves";
        Directory.CreateDirectory(saves);
        PlayerPrefs.Folder = Path.GetFullPath(saves);
        Console.WriteLine("Saves: " + PlayerPrefs.Folder);

        SmallLevel.Register();
        SmallLevel.Load();
        var holder = BralatraSwithPanelOnLoad.Instance;
        Console.WriteLine("Level " + holder.LevelNum.text + ", high score so far: " + (holder.HiScore.text == "" ? "none" : holder.HiScore.text));

        // -1 means no "Win" message yet; the listener overwrites it with the game time, so win >=
        // 0 tests whether it arrived.
        float win = -1f;
        Messenger.AddListener("Win", () => win = Time.time);
        var bed = UnityEngine.Object.FindObjectOfType<SpecialFinish>();
        // Walk returns false if IsFinished stays false for 30 seconds of game time.
        if (!SmallLevel.Walk(bed.transform.position, () => bed.IsFinished, 30f))
        {
            Console.WriteLine("The player did not reach the bed.");
            return;
        }
        Console.WriteLine("Bed " + bed.Group + " taken at " + Time.time.ToString("0.00") + " s");
        Host.RunUntil(() => win >= 0f, 5f);
        Console.WriteLine(win >= 0f ? "Win" : "No win");

        var finish = holder.Win.GetComponent<FinishController>();
        // The label must match TotalScore's text exactly, so any other text keeps the loop
        // running, for up to 20 seconds.
        Host.RunUntil(() => holder.Win.gameObject.activeSelf && finish.ScoreLabel.text == FinishController.TotalScore.ToString(), 20f);
        Host.Run(2f);
        int stars = 0;
        // A star counts only when its sprite is named "Win_Star".
        foreach (var star in new[] { finish.Star1, finish.Star2, finish.Star3 })
            stars += star.spriteName == "Win_Star" ? 1 : 0;
        Console.WriteLine("Score label: " + finish.ScoreLabel.text + " (" + finish.WinSplashes.text + ")");
        Console.WriteLine("Stars: " + stars + " of 3");

        PlayerPrefs.Reload();
        SafeNS.Load();
        var saved = new SafeNS(BralatraGameManager.AppName);
        bool found;
        // For level "2-2" the keys are lvl_2-2_hs and lvl_2-2_stars; the found flags are not
        // checked.
        Console.WriteLine("Saved high score: " + saved.Get<double>("lvl_" + SmallLevel.Name + "_hs", out found)
            + ", saved stars: " + saved.Get<double>("lvl_" + SmallLevel.Name + "_stars", out found));
    }
}
