/*
 * Drives the loading screen. On enable it picks a random localized tip and two background images
 * for the level's chapter, then the Loading coroutine loads LevelName asynchronously while
 * updating the slider and keeping BralatraInput calibrating. The static StillLoading is true from
 * the start of that coroutine until the scene is done, Duration seconds have passed and one more
 * frame has ended. LevelName must be set before the object is enabled. In edit mode only chapter 0
 * images are loaded, for preview, and the textures are unloaded on disable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using System.IO;

/// <summary>
/// Хэлпер к LoadingScene.
/// Управляет процессом загрузки и отрисовкой окна прогресса загрузки.
/// </summary>
[ExecuteInEditMode]
public class NguiLoading : MonoBehaviour
{
    public static string LevelName;
    public static bool StillLoading;
    public static bool IsRetry;
    public UILabel TipOfDayLabel;
    public TextAsset Tips;
    public UISlider Slider;
    public UITexture UiTexture1, UiTexture2;

    public string Path;
    public string HdSuffix;
    public string SdSuffix;
    public string[] Prefixes;
    public float Duration = 1;
    private LevelInfo _levelInfo;

    private void Awake()
    {
        if (!Application.isPlaying) return;
        _levelInfo = BralatraSwithPanelOnLoad.Instance.LevelInfo;
    }

    public static bool IsOldDevice()
    {
        var maxRes = Mathf.Max(Screen.width, Screen.height);
        // A device counts as old if its larger screen side is under 1000 pixels or its graphics
        // plus system memory is under 900 MB; for example, 1280x720 with 512 + 1024 MB does not.
        return maxRes < 1000 || SystemInfo.graphicsMemorySize + SystemInfo.systemMemorySize < 900;
    }

    /// <summary>
    /// Remembers the last chapter whose images were shown; it is reused when the level's chapter is
    /// unknown or 0.
    /// </summary>
    private int _lastChapter;

    private void LoadImagesForChapter(int chapter)
    {
        print(String.Format("Loading images for {0} chapter", chapter));
        var isOldDevice = IsOldDevice();
        // The placeholders go path, prefix, suffix, then image number, so the resource name is
        // Path+Prefixes[chapter]+suffix+"1". Prefixes needs one entry per zero-based chapter.
        UiTexture1.mainTexture = Resources.Load<Texture2D>(String.Format("{0}{1}{3}{2:0}", Path, Prefixes[chapter],
            1, isOldDevice ? SdSuffix : HdSuffix));
        UiTexture2.mainTexture = Resources.Load<Texture2D>(String.Format("{0}{1}{3}{2:0}", Path, Prefixes[chapter], 2,
            isOldDevice ? SdSuffix : HdSuffix));
    }

    private void OnEnable()
    {
        if (!Application.isPlaying)
        {
            LoadImagesForChapter(0);
            return;
        }
        Time.timeScale = 1;
        //Убираем экран hrap-ogogo, который мог быть вызван при неполучени ответа от сервера
        if (BralatraSwithPanelOnLoad.Instance != null)
            BralatraSwithPanelOnLoad.Instance.Hrap.Stop();
        
        Slider.value = 0f;
        Application.backgroundLoadingPriority = ThreadPriority.Low;
        print("Loading: " + LevelName);
        //Выставляем значение слайдера в 0. По умолчанию там максимум.

        var chapter = LoadTips();
        // LoadTips returns a 1-based chapter, or 0 for an unknown scene, so the value is shifted
        // to index Prefixes.
        if (chapter > 0)
        {
            chapter--;
            _lastChapter = chapter;
            LoadImagesForChapter(chapter);
        }
        else
        {
            LoadImagesForChapter(_lastChapter);
        }

        StartCoroutine("Loading");
    }

    void OnDisable()
    {
        print("Unloading images");
        Resources.UnloadAsset(UiTexture1.mainTexture);
        UiTexture1.mainTexture = null;
        Resources.UnloadAsset(UiTexture2.mainTexture);
        UiTexture2.mainTexture = null;
    }

    IEnumerator Loading()
    {
        StillLoading = true;
        BralatraInput.StartCalibration();
        // For the first 0.5 s, input is only calibrated; the scene load starts after that.
        float f = 0.5f;
        do
        {
            yield return new WaitForEndOfFrame();
            BralatraInput.Calibrate();
            f -= Time.deltaTime;
        } while (f > 0f);
        Resources.UnloadUnusedAssets();

        var operation = Application.LoadLevelAsync(LevelName);
        operation.priority = 0;
        var t = 0f;
        do
        {
            yield return new WaitForEndOfFrame();
                BralatraInput.Calibrate();
            Slider.value = operation.progress;
            // t advances only while it trails progress*Duration, and the loop after isDone keeps
            // the screen up until t reaches Duration, so the screen shows for at least about
            // Duration seconds.
            if (t / Duration < operation.progress)
                t += Time.deltaTime;
        } while (!operation.isDone);

        while (t / Duration < 1)
        {
            yield return new WaitForEndOfFrame();
                BralatraInput.Calibrate();
            t += Time.deltaTime;
        }

        BralatraInput.StopCalibration();
        yield return new WaitForEndOfFrame();
        StillLoading = false;
    }

    /// <summary>
    /// Lines are collected from the first "&gt;&gt;Chapter N" header with N no greater than the
    /// level's chapter until a header with a larger N. Other "&lt;&lt;" or "&gt;&gt;" lines and
    /// blank lines are skipped, and only lines starting with "[code]" for the current language,
    /// matched case-insensitively, are kept with that prefix removed: for code "en", "[en]Tip"
    /// becomes "Tip". Int32.Parse throws if a header has no number after the space.
    /// </summary>
    private int LoadTips()
    {
        TextReader reader = new StringReader(Tips.text);

        var tips = new List<string>(20);

        string line = string.Empty;
        //определяем уровень
        var temp = 0;
        if (_levelInfo.SceneExists(LevelName))
        {
            _levelInfo.GetSceneParams(LevelName, out temp);
        }
        else
        {
            temp = 0;
        }

        var add = false;
        //читаем все ТИПЫ
        while ((line = reader.ReadLine()) != null)
        {
            //читаем секцию, определяем хотим ли мы читать ее дальше
            if (!add)
            {
                if (line.StartsWith(">>Chapter") && Int32.Parse(line.Split(new[] { ' ' })[1]) <= temp)
                    add = true;

                continue;
            }
            //по достижению Темы выше данной, выходим
            if (line.StartsWith(">>Chapter") && Int32.Parse(line.Split(new[] { ' ' })[1]) > temp) break;

            //проходим строки Типов
            if (line.StartsWith("<<") || line.StartsWith(">>")) continue;
            if (string.IsNullOrEmpty(line.Trim())) continue;
            if (!line.ToLowerInvariant().StartsWith(String.Format("[{0}]", LocalizationManager.CurrentLanguageCode.ToLowerInvariant())))
                continue;
            tips.Add(line.Substring(LocalizationManager.CurrentLanguageCode.Length + 2));
        }

        // With no tips, Range(0, 0) returns 0, and the count check leaves the label empty instead
        // of indexing.
        var i = UnityEngine.Random.Range(0, tips.Count);
        TipOfDayLabel.text = tips.Count > 0 ? tips[i] : string.Empty;

        reader.Dispose();
        return temp;
    }
}
