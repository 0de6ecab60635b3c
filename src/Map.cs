/*
 * Positions the map's second camera horizontally on a chapter gate or a level marker and keeps it
 * inside horizontal limits. Awake caches the camera and transform and builds two lookups: chapter
 * number to gate, and chapter*100+level to level marker. On enable, the camera returns to the
 * chapter and level offset saved in the "BRALATRA_Obj2" store. CenterOnChapter instead jumps to a
 * chapter's gate and, half a second later, shows that gate's unlock panel. Every scroll ends in
 * ClampCameraPos, whose right bound depends on Mist's current right limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vellatix;
using UnityEngine;

public class Map : MonoBehaviour
{
    public Transform SecondCamera;
    public Mist Mist;
    private UIDraggableCamera _draggableCamera;
    private Transform _transform;
    private Dictionary<int, nGuiGate> _unlockChapters;
    /// <summary>
    /// The key is ChapterNum*100 plus the level number parsed from the object's name, so chapter 2
    /// level 7 is 207; keys stay distinct only while level numbers are below 100.
    /// </summary>
    private Dictionary<int, BralatraGuiLevel> _levelBullets;

    private void Awake()
    {
        _draggableCamera = SecondCamera.GetComponent<UIDraggableCamera>();
        _transform = transform;
        // Awake runs before OnEnable on the same object, so both lookups exist by the time
        // DelayedShow reads them.
        FillBullets();
    }

    /// <summary>
    /// Создает словарь Номер главы -> Уровне пуля
    /// Создает словарь Номер главы -> Окно открытия главы
    /// </summary>
    private void FillBullets()
    {
        // Inactive children are included. ToDictionary throws ArgumentException on duplicate
        // chapter numbers, and Int32.Parse throws FormatException if a level object's name is not
        // an integer.
        _unlockChapters = _transform.GetComponentsInChildren<nGuiGate> (true).ToDictionary(u => u.Chapter);
        _levelBullets =
            gameObject.GetComponentsInChildren<BralatraGuiLevel>(true).ToDictionary(level => level.ChapterNum*100 + Int32.Parse(level.name));
    }

    private void OnEnable()
    {
        StartCoroutine(ResetScroll());
        StartCoroutine(DelayedShow(0, false));
    }

    private System.Collections.IEnumerator ResetScroll()
    {
        yield return new WaitForEndOfFrame();

        // Waits until the end of the frame, then turns on every level component, inactive ones
        // included.
        Array.ForEach(GetComponentsInChildren<BralatraGuiLevel>(true), tgl =>
            { tgl.enabled = true; });

        // The Facebook prompt appears only when a connection exists but the player is not logged
        // in.
        if (BralatraFacebook.IsConnectionEstablished && !BralatraFacebook.LoggedIn)
        {
            BralatraSwithPanelOnLoad.Instance.ConnectToFB.Show();
        }
    }

    /// <summary>
    /// Анимирует скролл к нужному пункту
    /// </summary>
    /// <param name="targetChapter">Пункт назначения</param>
    /// <param name="unclockNextChapter">Показывать ли панель анлока</param>
    public void CenterOnChapter(int targetChapter, bool unclockNextChapter)
    {
        // Chapter 1 and lower are ignored, so the camera stays where it is.
        if (targetChapter <= 1)
            return;

        StartCoroutine(DelayedShow(targetChapter, unclockNextChapter));
    }

    private System.Collections.IEnumerator DelayedShow(int targetChapter, bool unlockNextChapter)
    {
        if (unlockNextChapter)
        {
            ScrollTo(targetChapter, true);
        }
        else
        {
            // This branch runs on every enable (OnEnable passes 0, false) and restores the saved
            // position; the stored values are doubles and are truncated to int.
            var safe = new SafeNS("BRALATRA_Obj2");
            SafeNS.Load();
            int ch = (int)safe.Get<double>("mapOffsetCh"), lvl = (int)safe.Get<double>("mapOffsetLvl");
            ScrollTo(ch, lvl, true);
        }
        
        //устанавливаем положение камеры на нужный уровень

        yield return new WaitForSeconds(0.5f);
        if (unlockNextChapter)
        {
            // targetChapter must have a gate here; unlike ScrollTo, this indexer has no key check
            // and throws KeyNotFoundException otherwise.
            _unlockChapters[targetChapter].ShowUnlockPanel(false);
        }
    }

    private void ScrollTo(int ch, bool immediate = false)
    {
        if (!_unlockChapters.ContainsKey(ch)) return;

        // Only x is taken from the target's world position; the camera keeps its y and z.
        Vector3 v = SecondCamera.position;
        v.x = _unlockChapters[ch].CachedTransform.position.x;
        SecondCamera.position = v;
        ClampCameraPos(ref SecondCamera);
    }

    private void ScrollTo(int ch, int lvl, bool immediate = false)
    {
        // A missing chapter/level key returns without moving or clamping the camera.
        if (!_levelBullets.ContainsKey(ch * 100 + lvl)) return;

        Vector3 v = SecondCamera.position;
        v.x = _levelBullets[ch*100 + lvl].CachedTransform.position.x;
        SecondCamera.position = v;
        ClampCameraPos(ref SecondCamera);
    }

    private void ClampCameraPos(ref Transform tr)
    {
        // Clamps local x, while ScrollTo sets world x. Example: panel width 1280 gives halfWidth
        // 640, a left bound of -417+640 = 223, and a right bound of
        // min(PositionsPerChapter[limit]-640-56.5, 3263); with a position of 2000 that is 1303.5.
        Vector3 curPos = tr.localPosition;
        float panelWidth = _transform.parent.GetComponent<UIPanel>().width;
        var halfWidth = panelWidth*0.5f;
        var upIcon1 = Mist.PositionsPerChapter[Mist.GetRightLimit()] - halfWidth - 56.5f;
        var limit = Mathf.Min(upIcon1, (3903 - halfWidth));
        print(limit);
        curPos.x = Mathf.Clamp(curPos.x, (-1 * 417 + halfWidth), limit);
        tr.localPosition = curPos;
    }
}
