/*
 * Tests the loading screen, the texture switcher and the expansion-file loader by building each
 * object through Host.Build and then stepping frames or simulated time. ScreenTest registers a
 * blank texture for every chapter, size and picture number, so the screens under test can look
 * pictures up by path. Kept builds the persistent object that holds the level list the loading
 * screen reads. Loading sets the static NguiLoading.LevelName before the build, and a later test
 * changes it before re-enabling the screen to check the screen follows it. Picture fetches the
 * same registered instance, so Assert.Same compares identity.
 */
using System.IO;
using UnityEngine;
using Xunit;

// Clears the flags the screens share, registers blank chapter pictures, restores the device settings.
public abstract class ScreenTest : GameTest
{
    protected ScreenTest()
    {
        // Registers 2 sizes × 3 chapters × 2 pictures = 12 textures, such as Loading/ch2_hd1 for
        // chapter 2, size hd, picture 1; the tests expect these exact paths.
        foreach (var s in new[] { "hd", "sd" })
            for (int c = 1; c <= 3; c++)
                for (int n = 1; n <= 2; n++)
                    Host.RegisterResource("Loading/ch" + c + "_" + s + n, new Texture2D(1, 1));
    }

    // The kept object levels find: the panel switcher (inactive: only its fields are read) with its LevelInfo.
    protected static GameObject Kept()
    {
        var root = new GameObject("Kept");
        // Survives level loads, so a loading screen built as a child of this root stays alive
        // while Application.LoadLevel runs.
        Object.DontDestroyOnLoad(root);
        var sw = Child<Transform>(root, "Switch").gameObject;
        sw.SetActive(false);
        // Assigned directly so that other code finds the switcher through the static Instance;
        // Hrap is the audio source the first loading test expects to be stopped.
        var i = BralatraSwithPanelOnLoad.Instance = sw.AddComponent<BralatraSwithPanelOnLoad>();
        i.Hrap = sw.AddComponent<AudioSource>();
        i.LevelInfo = ScriptableObject.CreateInstance<LevelInfo>();
        // Chapter and Level come from the name's digits: "2-1" gives n[0]-'0' = 2 and n[2]-'0' =
        // 1, so each name must be one digit, a dash and one digit.
        foreach (var n in new[] { "1-1", "1-2", "2-1", "3-1" })
            i.LevelInfo.LevelInfos.Add(new LevelInfo.LevelData { Name = n, Chapter = n[0] - '0', Level = n[2] - '0' });
        i.LevelInfo.Init();
        return root;
    }

    /// <summary>
    /// Registers build as the scene factory for level and loads it; build may be null. The single
    /// Host.Frame lets the load happen before the caller asserts.
    /// </summary>
    protected static void Load(string level, System.Action build = null)
    {
        Host.Scenes[level] = build;
        Application.LoadLevel(level);
        Host.Frame();
    }
}

public class LoadingTests : ScreenTest
{
    /// <summary>
    /// Builds the screen under a fresh Kept root, with chapter prefixes ch1 to ch3 and the _hd and
    /// _sd suffixes; a null tips argument uses the LoadingTips resource, otherwise the given text.
    /// </summary>
    static NguiLoading Loading(string level, string tips = null)
    {
        NguiLoading.LevelName = level;
        NguiLoading l = null;
        Host.Build(() =>
        {
            var go = Child<Transform>(Kept(), "Loading").gameObject;
            l = go.AddComponent<NguiLoading>();
            l.TipOfDayLabel = Child<UILabel>(go, "Tip");
            l.Slider = Child<UISlider>(go, "Slider");
            l.UiTexture1 = Child<UITexture>(go, "Picture1");
            l.UiTexture2 = Child<UITexture>(go, "Picture2");
            l.Tips = tips == null ? Resources.Load<TextAsset>("LoadingTips") : new TextAsset(tips);
            l.Path = "Loading/";
            l.HdSuffix = "_hd";
            l.SdSuffix = "_sd";
            l.Prefixes = new[] { "ch1", "ch2", "ch3" };
            // Music playing and timeScale 0 are the state the screen is expected to undo: the
            // first test checks that the music stops and timeScale returns to 1.
            BralatraSwithPanelOnLoad.Instance.Hrap.Play();
            Time.timeScale = 0f;
        });
        return l;
    }

    static Texture Picture(string name)
    {
        return Resources.Load<Texture2D>("Loading/" + name);
    }

    [Fact]
    public void Loading_screen_shows_a_tip_and_the_chapter_pictures_then_loads_the_level()
    {
        bool built = false;
        // The 2-1 factory only sets built, so the test can tell the moment the level itself loads.
        Host.Scenes["2-1"] = () => built = true;
        var l = Loading("2-1");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(BralatraSwithPanelOnLoad.Instance.Hrap.isPlaying);
        Assert.Equal(0f, l.Slider.value);
        // The shown tip must appear in the tips text as a whole line tagged [en].
        Assert.Contains("[en]" + l.TipOfDayLabel.text + "\n", l.Tips.text);
        // Level 2-1 is chapter 2, so the pictures use prefix ch2; with the screen size left as it
        // is, the hd pictures are chosen.
        Assert.Same(Picture("ch2_hd1"), l.UiTexture1.mainTexture);
        Assert.Same(Picture("ch2_hd2"), l.UiTexture2.mainTexture);

        // The level must not load in the first 0.45 s and must load within 0.2 s after that, with
        // the slider already past 0.8.
        Host.Run(0.45f);
        Assert.False(built);
        Assert.True(Host.RunUntil(() => built, 0.2f));
        Assert.True(l.Slider.value > 0.8f);
        // The screen stays up after the level loads and finishes between 1.5 and 1.6 s of game
        // time, with the slider full.
        Assert.True(Host.RunUntil(() => !NguiLoading.StillLoading, 2f));
        Assert.InRange(Time.time, 1.5f, 1.6f);
        Assert.Equal(1f, l.Slider.value);
        Assert.Contains(Host.Log, s => s.StartsWith("Offset:"));

        // Hiding the screen releases its pictures.
        l.gameObject.SetActive(false);
        Assert.Null(l.UiTexture1.mainTexture);
    }

    [Fact]
    public void Tips_follow_chapter_and_language_pictures_the_device_and_an_unknown_level_keeps_the_last()
    {
        // An 800 × 480 screen selects the sd pictures.
        Screen.width = 800;
        Screen.height = 480;
        // Sections start with >>. Level 3-1 takes the Chapter 2 section, the last one not past
        // chapter 3, and the [EN] line matches English despite its case, so the tip is "two".
        var l = Loading("3-1", ">>Chapter 2\n[ru]два\n\n[EN]two\n>>Chapter 4\n[en]four\n");
        Assert.Equal("two", l.TipOfDayLabel.text);
        Assert.Same(Picture("ch3_sd2"), l.UiTexture2.mainTexture);

        l.gameObject.SetActive(false);
        // For a name missing from LevelInfo, the tip is empty and the pictures stay those of
        // chapter 3, the last chapter used.
        NguiLoading.LevelName = "bonus";
        l.gameObject.SetActive(true);
        Assert.Equal("", l.TipOfDayLabel.text);
        Assert.Same(Picture("ch3_sd1"), l.UiTexture1.mainTexture);
    }

    [Fact]
    public void Texture_switcher_loads_its_picture_for_the_device_and_drops_it_when_hidden()
    {
        UITextureSwitcher sw = null;
        Host.Build(() =>
        {
            sw = new GameObject("Bg", typeof(UITexture)).AddComponent<UITextureSwitcher>();
            sw.PathAndName = "Loading/ch1_";
            // The path is PathAndName plus the suffix, here Loading/ch1_hd1 or Loading/ch1_sd1.
            sw.HdSuffix = "hd1";
            sw.SdSuffix = "sd1";
        });
        var tex = sw.GetComponent<UITexture>();
        Assert.Same(Picture("ch1_hd1"), tex.mainTexture);
        tex.gameObject.SetActive(false);
        Assert.Null(tex.mainTexture);
        // Width 960 selects sd the next time the object is enabled.
        Screen.width = 960;
        tex.gameObject.SetActive(true);
        Assert.Same(Picture("ch1_sd1"), tex.mainTexture);
    }

    /// <summary>
    /// Sets the expansion folder, adds Obb and 3dMenu to the build list with a null 3dMenu factory,
    /// then builds the loader and runs one frame so the status label is filled.
    /// </summary>
    static UILabel Obb(string folder)
    {
        GooglePlayDownloader.ExpansionFolder = folder;
        Host.BuildScenes.AddRange(new[] { "Obb", "3dMenu" });
        Host.Scenes["3dMenu"] = null;
        UILabel label = null;
        Host.Build(() => (label = new GameObject("Obb").AddComponent<UILabel>()).gameObject.AddComponent<ObbLoader>().StatusLabel = label);
        Host.Frame();
        return label;
    }

    [Fact]
    public void Obb_loader_opens_the_menu_fetching_a_missing_file_and_quits_without_storage()
    {
        // A folder with no file in it: the label asks for a download, and the menu opens after
        // more than 1.4 s and within 2.4 s.
        var label = Obb(Path.Combine(PrefsDir, "obb"));
        Assert.StartsWith("[ff0000]N[-]eed to download", label.text);
        Host.Run(1.4f);
        Assert.Equal("", Application.loadedLevelName);
        Assert.True(Host.RunUntil(() => Application.loadedLevelName == "3dMenu", 1f));
        // After a reset, a second run with the same folder opens the menu on the first frame,
        // because the first run left the file there.
        Host.Reset();
        Obb(Path.Combine(PrefsDir, "obb"));
        Assert.Equal("3dMenu", Application.loadedLevelName);

        Host.Reset();
        // A null folder means no storage: a quit is requested after 20 s, no earlier than 19.9 s
        // and by 20.1 s.
        label = Obb(null);
        Assert.StartsWith("[ff0000]N[-]o storage", label.text);
        Host.Run(19.9f);
        Assert.False(Host.QuitRequested);
        Host.Run(0.2f);
        Assert.True(Host.QuitRequested);
    }
}
