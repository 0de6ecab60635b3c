/*
 * Covers comic panels, their frame animation, the tutorial chain and the level-number fader, often
 * with time stopped or slowed to show that they run on real time. Anim registers four textures and
 * builds an nGuiTextureAnimation with two tips and two sprite sizes; Comic puts one in a comics
 * panel and makes the comic's button its click target; Tutorial builds a Tutorials panel with its
 * own animation. The static nGuiComics.ComicsRunning is set by the tests to put a comic in
 * progress, and nGuiComics.GamePanelToShow is read back to see which panel a comic hands on.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Params = nGuiTextureAnimation.SpriteParams;
using Tip = nGuiTextureAnimation.Tip;

public class ComicsTests : ScreenTest
{
    static nGuiTextureAnimation Anim(GameObject parent, bool tutorial)
    {
        // The four names are registered in this order; the animation test records the order in
        // which they actually play.
        var names = new[] { "b_2", "a_10", "a_02", "b_1" };
        foreach (var n in names)
            Host.RegisterResource(n, new Texture2D(1, 1) { name = n });
        var a = Child<MeshRenderer>(parent, "Anim").gameObject.AddComponent<nGuiTextureAnimation>();
        a.IsTutorial = tutorial;
        a.FPS = 10;
        // Looping from frame 2 and ending after 8 frames gives 8 textures shown, with frames 2 and
        // 3 repeating: b_1, b_2, a_02, a_10, a_02, a_10, a_02, a_10.
        a.LoopFromFrame = 2;
        a.EndAfter = 8;
        a.SpriteNames = names;
        // The comic's animation gets one tip from the start and one from frame 2, while tutorial
        // animations get none.
        a.Tips = tutorial ? new Tip[0] : new[] { new Tip { Message = "win_title_0" }, new Tip { Message = "win_title_1", ShowAtFrame = 2 } };
        // The second params take over from frame 3, which is why the final scale is 200 by 100.
        a.SpriteParamses = new[] { new Params { SpriteSize = new Vector2(100, 50), SpritePos = new Vector2(10, 20) },
            new Params { ChangeAtFrame = 3, SpriteSize = new Vector2(200, 100), SpritePos = new Vector2(-5, 0) } };
        a.Label = Child<UILabel>(parent, "Label");
        a.Balloon = Child<UISprite>(parent, "Balloon");
        return a;
    }

    static UIPanel Panel(string name)
    {
        var p = new GameObject(name).AddComponent<UIPanel>();
        // Panels start inactive so the tests can see which one a click shows.
        p.gameObject.SetActive(false);
        return p;
    }

    static nGuiComics Comic(UIPanel game)
    {
        nGuiComics c = null;
        // Set before the build so the comic starts out as running.
        nGuiComics.ComicsRunning = true;
        Host.Build(() =>
        {
            var root = new GameObject("Comics1");
            c = Child<BoxCollider>(root, "Button").gameObject.AddComponent<nGuiComics>();
            c.gameObject.AddComponent<UISprite>();
            c.ButtonCollider = c.GetComponent<BoxCollider>();
            c.ThisPanel = root.AddComponent<UIPanel>();
            c.Panel = game;
            c.TapGameObject = Child<Transform>(root, "Tap").gameObject;
            c.TapGameObject.SetActive(false);
            // The comic's button is the animation's click target.
            Anim(root, false).Target = c.gameObject;
        });
        return c;
    }

    static Tutorials Tutorial(string name, string suffix)
    {
        var t = new GameObject(name).AddComponent<UIPanel>().gameObject.AddComponent<Tutorials>();
        t.TapLabel = Anim(t.gameObject, true).Label.gameObject;
        t.CustomSaveKeySuffix = suffix;
        return t;
    }

    [Fact]
    public void Comic_slides_in_wakes_its_button_in_real_time_and_a_click_shows_the_game()
    {
        var game = Panel("Game");
        var c = Comic(game);
        // Time is stopped to show that the slide-in and the button's wake-up run on real time.
        Time.timeScale = 0f;
        var anim = c.TextureAnimation;
        // The animation starts at -490 on x, 500 to the left of its 10, 20 position.
        Assert.Equal(new Vector3(-490, 20, 0), anim.transform.localPosition);
        // It stays disabled through 0.65 s, and by 0.75 s it is enabled and in place.
        Host.Run(0.65f);
        Assert.False(anim.enabled);
        Host.Run(0.1f);
        Assert.True(anim.enabled);
        Assert.Equal(new Vector3(10, 20, 0), anim.transform.localPosition);
        // The button's collider turns on and the tap hint shows between about 2.95 s and 3.05 s.
        Host.Run(2.2f);
        Assert.False(c.ButtonCollider.enabled);
        Host.Run(0.1f);
        Assert.True(c.ButtonCollider.enabled && c.TapGameObject.activeSelf);

        // A click ends the comic, sets the time scale back to 1, shows the game panel and hides
        // the comic panel.
        c.SendMessage("OnClick");
        Assert.False(nGuiComics.ComicsRunning);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(game.gameObject.activeSelf);
        Assert.False(c.ThisPanel.gameObject.activeSelf);
    }

    [Fact]
    public void Comic_click_goes_to_the_next_level_or_leaves_the_game_panel_to_the_tutorials()
    {
        Kept();
        Load("1-1");
        BralatraSwithPanelOnLoad.ApplyDefaultSave();
        var game = Panel("Game");
        var c = Comic(game);
        Host.Build(() =>
        {
            c.BralatraNext = new GameObject("Next", typeof(NGUISwitchMenu)).AddComponent<BralatraNext>();
            c.BralatraNext.LoadingPanel = Panel("Loading");
        });
        // With a BralatraNext set, a click after 1-1 loads 1-2 and keeps the game panel hidden.
        c.SendMessage("OnClick");
        Assert.Equal("1-2", NguiLoading.LevelName);
        Assert.False(game.gameObject.activeSelf);

        // Without BralatraNext and with a tutorial in the scene, the game panel is handed to
        // GamePanelToShow and neither panel is left active.
        c.BralatraNext = null;
        Host.Build(() => Tutorial("Tutorial", ""));
        c.SendMessage("OnClick");
        Assert.Same(game, nGuiComics.GamePanelToShow);
        Assert.False(game.gameObject.activeSelf || c.ThisPanel.gameObject.activeSelf);
    }

    [Fact]
    public void Texture_animation_plays_sorted_frames_in_real_time_switches_tips_loops_and_clicks_its_target()
    {
        var c = Comic(Panel("Game"));
        var a = c.TextureAnimation;
        int baseDone = 0, done = 0;
        a.BaseAnimationFinished += () => baseDone++;
        a.AnimationFinished += () => done++;
        // Waits for the slide-in to enable the animation.
        Assert.True(Host.RunUntil(() => a.enabled, 1f));
        // At half time scale, deactivating and reactivating the object restarts the animation: the
        // first texture is recorded and the first tip reads Good.
        Time.timeScale = 0.5f;
        Host.Frame();
        a.gameObject.SetActive(false);
        a.gameObject.SetActive(true);
        var mat = a.GetComponent<MeshRenderer>().sharedMaterial;
        var shown = new List<string> { mat.mainTexture.name };
        Assert.Equal("Good", a.Label.text);
        float start = Time.realtimeSinceStartup;
        // Textures are recorded each time one changes, until AnimationFinished fires; 8 frames at
        // 10 FPS take 0.8 s of real time even at half scale.
        Assert.True(Host.RunUntil(() =>
        {
            if (mat.mainTexture.name != shown.Last())
                shown.Add(mat.mainTexture.name);
            return done > 0;
        }, 2f));
        Assert.InRange(Time.realtimeSinceStartup - start, 0.8f, 0.9f);
        Assert.Equal(new[] { "b_1", "b_2", "a_02", "a_10", "a_02", "a_10", "a_02", "a_10" }, shown);
        // The base-animation-finished event has fired once, and the frame-2 tip and the frame-3
        // size are in effect by the end.
        Assert.Equal(1, baseDone);
        Assert.Equal("Great!", a.Label.text);
        Assert.Equal(new Vector3(200, 100, 0), a.transform.localScale);

        // ComicsRunning stays true for 5.9 more seconds and is cleared by 6.1 s, once the
        // animation has clicked its target, the comic button.
        Host.Run(5.9f);
        Assert.True(nGuiComics.ComicsRunning);
        Host.Run(0.2f);
        Assert.False(nGuiComics.ComicsRunning);
    }

    [Fact]
    public void Tutorials_wait_for_the_comic_pause_chain_and_show_the_game_panel_once_per_level()
    {
        Kept();
        Tutorials first = null, second = null;
        UIPanel game = null;
        // A scene builder passed to Load, so the same scene is built again after the restart.
        System.Action scene = () =>
        {
            Child<UICamera>(new GameObject("UI Root"), "Camera");
            nGuiComics.GamePanelToShow = game = Panel("Game");
            first = Tutorial("Tutorial1", "");
            // The second tutorial, with suffix b, is chained after the first and starts inactive.
            first.NexTutorial = second = Tutorial("Tutorial2", "b");
            second.DoNotBlockClosingMethod = true;
            second.gameObject.SetActive(false);
        };
        // While a comic runs, the first tutorial stays at alpha 0; within 0.05 s of the comic
        // ending it shows, stops time and has moved the second tutorial under the UI camera.
        nGuiComics.ComicsRunning = true;
        Load("1-2", scene);
        Host.Run(0.3f);
        var panel = first.GetComponent<UIPanel>();
        Assert.Equal(0f, panel.alpha);
        nGuiComics.ComicsRunning = false;
        Host.Run(0.05f);
        Assert.Equal(1f, panel.alpha);
        Assert.Equal(0f, Time.timeScale);
        Assert.Same(UICamera.list[0].transform, second.transform.parent);
        // A Close before the tap label shows leaves the tutorial in place; the label then appears
        // within a second.
        first.Close();
        Host.Frame();
        Assert.True(first);
        Assert.True(Host.RunUntil(() => first.TapLabel.activeSelf, 1f));

        // Once the tap label shows, Close removes the first tutorial while time stays stopped;
        // closing the second one removes it within 0.6 s, restarts time, ends IsRunning and shows
        // the game panel.
        first.Close();
        Host.Run(0.05f);
        Assert.False(first);
        Assert.Equal(0f, Time.timeScale);
        second.Close();
        Host.Run(0.6f);
        Assert.False(second);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Tutorials.IsRunning);
        Assert.True(game.gameObject.activeSelf);

        // After a restart and reload of the same level, neither tutorial is left and the game
        // panel shows at once.
        Restart();
        Load("1-2", scene);
        Host.Run(0.05f);
        Assert.False(first || second || Tutorials.IsRunning);
        Assert.True(game.gameObject.activeSelf);
    }

    [Fact]
    public void Fader_shows_the_level_number_after_the_comic_and_fades_it_out()
    {
        Kept();
        UILabel label = null;
        nGuiComics.ComicsRunning = true;
        // The fader shows the level name but stays invisible while the comic runs; after the comic
        // ends it reaches full alpha within 0.45 s, is partly faded 0.5 s later and is gone after
        // 0.6 s more.
        Load("2-1", () => (label = new GameObject("Fader").AddComponent<UILabel>()).gameObject.AddComponent<BralatraFader>());
        Host.Run(0.3f);
        Assert.Equal("2-1", label.text);
        Assert.Equal(0f, label.alpha);
        nGuiComics.ComicsRunning = false;
        Host.Run(0.45f);
        Assert.Equal(1f, label.alpha);
        Host.Run(0.5f);
        Assert.InRange(label.alpha, 0.1f, 0.9f);
        Host.Run(0.6f);
        Assert.Equal(0f, label.alpha);
    }

    [Fact]
    public void Win_titles_and_labels_read_the_terms_in_the_language_of_the_device()
    {
        // The device language is set before the level loads, so the localized terms come out in
        // Russian.
        Application.systemLanguage = SystemLanguage.Russian;
        Kept();
        FinishController fin = null;
        BralatraRoot root = null;
        UILabel input = null;
        Load("2-1", () =>
        {
            new GameObject("Facebook").AddComponent<BralatraFacebook>();
            root = new GameObject("Root").AddComponent<BralatraRoot>();
            (input = new GameObject("Input").AddComponent<UILabel>()).gameObject.AddComponent<nGuiToggleInput>().Label = input;
            fin = Panel("Finish").gameObject.AddComponent<FinishController>();
            // Each public Component field of FinishController gets a child object named after the
            // field, holding a component of the field's type.
            foreach (var f in typeof(FinishController).GetFields().Where(f => typeof(Component).IsAssignableFrom(f.FieldType)))
                f.SetValue(fin, Child<Transform>(fin.gameObject, f.Name).gameObject.AddComponent(f.FieldType));
        });
        // The toggle input label and, with a score of 960, the win splash show Russian terms, and
        // no exception is logged.
        Assert.Equal("Наклон", input.text);
        root.CurrentScore = 960;
        fin.gameObject.SetActive(true);
        Host.Run(1.6f);
        Assert.Equal("Идеально!", fin.WinSplashes.text);
        Assert.DoesNotContain(Host.Log, s => s.Contains("Exception"));
    }
}
