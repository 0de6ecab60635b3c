/*
 * Drives a runner level. Awake lays random track segments into a grid of cells keyed x + z *
 * Width, links cells that must spawn together, and reveals three random score adders. Floor tiles
 * are pooled in only a few rows ahead of the leading player and drop into place. Meanwhile a
 * monster advances along z at a fixed speed and ends the game if it reaches the rearmost player in
 * the same lane. LateUpdate runs a shaking intro camera for IntroDuration seconds before switching
 * cameras, and FixedUpdate ends the game when a player has no ground beneath them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Vellatix;
using UnityEngine;
using System;

public class SleepRunner : MonoBehaviour
{
    private static SleepRunner _manager;
    public string FloorName = "Runner_Floor_Wood";
    public float IntroDuration = 3f;
    public Camera BackCamera;
    public int Width = 3;
    public int Height = 5;
    public int TotalHeight = 50;
    public float MosterSpeed = 1f;
    public float PlayerSpeed = 1f;
    public Camera MainCamera;
    [HideInInspector]
    public Dictionary<int, BralatraCell> Cells = new Dictionary<int, BralatraCell>();//Ячейки карты 
    public Transform Monster;//Враг
    public Transform[] Players;//Игроки
    public Segment SegmentStart;
    public Segment[] SegmentsEasyToHard;
    public float[] SegmentsChance;
    public Segment SegmentFinish;
    private Transform _cameraTransform;
    private Transform _backCameraTransform;
    private Vector3 _cameraDz;
    private Vector3 _backCameraDz;
    private int _lastZ;
    private bool _isGameOver;
    private float _intro;//Таймер интро
    private float _headRotateTimeout;
    private Animator[] _animators;
    private Animator _monsterAnimator;
    private GameObject _pauseGameObject;
    public static SleepRunner Instance
    {
        // Falls back to a scene search when read before Awake has assigned _manager.
        get { return _manager ?? (_manager = (SleepRunner)FindObjectOfType(typeof(SleepRunner))); }
    }
    /// <summary>
    /// Позиция игрока, ушедшего дальше всех
    /// </summary>
    public float PlayerPos
    {
        get
        {
            return Players.Max(pl => pl.position.z);
        }
    }
    public float EnemyPos { get; private set; }
    public bool IsIntroCamera
    {
        // Stays false once LateUpdate sets _intro to 1000 at the end of the intro.
        get { return _intro < IntroDuration; }
    }
    void Awake()
    {
        _manager = this;
        // OnDestroy clears this flag again.
        BralatraGameManager.IsRunner = true;

        _monsterAnimator = Monster.GetChild(0).GetComponent<Animator>();
        _cameraTransform = (MainCamera).transform;
        _backCameraTransform = (BackCamera).transform;
        // The back camera shows first, and LateUpdate swaps to the main camera when the intro
        // ends.
        MainCamera.gameObject.SetActive(false);
        BackCamera.gameObject.SetActive(true);

        // The starting camera positions become offsets, and LateUpdate adds the leading player's z
        // to them.
        _cameraDz = _cameraTransform.position;
        _backCameraDz = _backCameraTransform.position;

        _animators = new Animator[Players.Length];
        for (int i = 0; i < Players.Length; i++)
        {
            _animators[i] = Players[i].GetComponent<Animator>();
        }

        
        // Turns per-segment chances into running totals, so each segment owns a band on 0 to 100.
        // For example, chances {50, 30, 20} give {50, 80, 100}, and a roll of 60 lands in band 1
        // (50 to 80). SegmentsChance must not be empty.
        var chanse = new float[SegmentsChance.Length];
        chanse[0] = SegmentsChance[0];
        for (int i = 1; i < chanse.Length; i++)
        {
            chanse[i] = chanse[i - 1] + SegmentsChance[i];
        }


        int prev = -1;
        var start = 0;
        do
        {
            // The start segment always comes first. Each placed segment advances start by the
            // value RunnerHelper.Load returns, plus one.
            if (start == 0)
            {
                start = start + RunnerHelper.Load(SegmentStart, start, Instantiate) + 1;
                continue;
            }

            var index = 0;
            var iterations = 0;
            do
            {
                // A roll outside every band, which can happen when the chances total under 100,
                // picks index 0.
                var value = UnityEngine.Random.Range(0f, 100f);
                index = 0;
                for (int i = 0; i < chanse.Length; i++)
                {
                    if (value >= chanse[i] - SegmentsChance[i] && value < chanse[i])
                    {
                        index = i;
                        break;
                    }
                }
                iterations++;
                // Rerolls until the segment differs from the previous one, but gives up after 11
                // rolls and accepts the repeat.
                if (iterations > 10)
                {
                    Debug.LogError("After 10 rounds can not find another segment. Breaking for prevent infinite loop.");
                    break;
                }
            } while (prev == index);
            prev = index;


            start = start + RunnerHelper.Load(SegmentsEasyToHard[index], start, Instantiate) + 1;
        } while (start < TotalHeight);

        // The finish segment gets no extra row. TotalHeight is then reset to five rows past its
        // end, replacing the inspector value.
        start = start + RunnerHelper.Load(SegmentFinish, start, Instantiate);

        TotalHeight = start + 5;

        for (int i = 0; i < Width; i++)
        {
            for (int j = 0; j < TotalHeight; j++)
            {
                // With Width 3, the cell in column 2 of row 4 has key 14.
                if (!Cells.ContainsKey(i + j * Width))
                    continue;
                if (Cells[i + j * Width].IsAttached)
                    continue;
                Vector2 offset;
                // When a cell needs a partner at the returned offset, the partner is parented
                // under it and marked attached. Update's spawning then skips the partner and
                // spawns it alongside this cell instead.
                if (PoolDespawn.NeedAssociation(Cells[i + j * Width].transform, out offset))
                {
                    Cells[i + (int)offset.x + (j + (int)offset.y) * Width].IsAttached = true;
                    Cells[i + (int)offset.x + (j + (int)offset.y) * Width].transform.parent = Cells[i + j * Width].transform;
                    Cells[i + j * Width].HasAttachement = true;
                    Cells[i + j * Width].AttachementOffset = offset;
                }
            }
        }

        //Randomize score adders
        var scoreAdders = BralatraRoot.Instance.gameObject.GetComponentsInChildren<ScoreAdder>(true);
        // Only runs when more than three adders exist. It shows three of them, picked at random
        // among those not yet enabled.
        if (scoreAdders != null && scoreAdders.Length > 3)
        {
            for (int i = 0; i < 3; i++)
            {
                int val;
                do
                {
                    val = UnityEngine.Random.Range(0, scoreAdders.Length);
                } while (scoreAdders[val].Enabled());
                scoreAdders[val].Show();
            }
        }
    }
    void OnDestroy()
    {
        BralatraGameManager.IsRunner = false;
    }
    void Start()
    {
        // The pause UI stays hidden until LateUpdate ends the intro.
        _pauseGameObject = UIRoot.list[0].transform.GetChild(0).FindChild("[P] Game").GetComponentsInChildren<nGuiOnPause>(true)[0].gameObject;
        NGUITools.SetActive(_pauseGameObject, false);

        // Pre-spawns the first Height * 2.5 rows at ground level, which is rows 0 to 12 for Height
        // 5. _lastZ ends on the last row visited, whether or not that row had cells, and Update
        // continues from there.
        for (int x = 0; x < Width; x++)
        {
            for (int y = 0; y < Height * 2.5f; y++)
            {
                _lastZ = y;
                if (!Cells.ContainsKey(x + y * Width))
                    continue;
                float dx = Cells[x + y * Width].transform.position.x;
                string pref = Cells[x + y * Width].PrefabFloor;
                // An unset, "default" or "null" floor prefab name means the standard FloorName
                // tile.
                if (string.IsNullOrEmpty(pref) || pref == "default" || pref == "null")
                    pref = FloorName;
                var go = PoolManager.Spawn(pref, new Vector3(dx, 0, y)).GetComponent<PoolDespawn>();
                go.Cell = Cells[x + y * Width];
                go.StartMoving();
                go.StopMoving();
            }
        }

        StartCoroutine(Head());
        if (Application.isEditor || Debug.isDebugBuild)
            StartCoroutine(Dodo());

        _monsterAnimator.SetBool("angry", false);
    }

    /// <summary>
    /// Turns every player's head once, for one second, at the start.
    /// </summary>
    IEnumerator Head()
    {
        foreach (var t in Players)
        {
            t.GetComponent<Animator>().SetBool("Head", true);
        }
        yield return new WaitForSeconds(1f);
        foreach (var t in Players)
        {
            t.GetComponent<Animator>().SetBool("Head", false);
        }
    }

    /// <summary>
    /// Runs only in the editor and debug builds. After three seconds it prints the first player's
    /// and the monster's average z speed, in units per second, over two consecutive ten-second
    /// windows.
    /// </summary>
    IEnumerator Dodo()
    {
        yield return new WaitForSeconds(3f);

        _lpz_p = Players[0].position.z;
        _lpz_m = Monster.position.z;

        yield return new WaitForSeconds(10f);

        _lpz_p = (Players[0].position.z - _lpz_p) / 10;
        _lpz_m = (Monster.position.z - _lpz_m) / 10;

        print(_lpz_p + "; " + _lpz_m);

        _lpz_p = Players[0].position.z;
        _lpz_m = Monster.position.z;

        yield return new WaitForSeconds(10f);

        _lpz_p = (Players[0].position.z - _lpz_p) / 10;
        _lpz_m = (Monster.position.z - _lpz_m) / 10;

        print(_lpz_p + "; " + _lpz_m);
    }
    float _lpz_p, _lpz_m;

    void Update()
    {
        if (BralatraGameManager.IsFinished)
            return;
        if (nGuiComics.ComicsRunning)
            return;
        // Between 10 and 11 seconds the heads are turned; at 11 they reset and the timer restarts.
        // This gives one second of turning in every eleven.
        _headRotateTimeout += Time.deltaTime;
        if (_headRotateTimeout > 10 && _headRotateTimeout < 11)
        {
            for (int i = 0; i < _animators.Length; i++)
            {
                _animators[i].SetBool("Head", true);
            }
        }
        else if (_headRotateTimeout >= 11)
        {
            for (int i = 0; i < _animators.Length; i++)
            {
                _animators[i].SetBool("Head", false);
            }
            _headRotateTimeout = 0;
        }
        // At most one row is streamed in per frame, whenever the leading player comes within
        // Height rows of the last spawned row. Past TotalHeight, _lastZ keeps rising but nothing
        // spawns.
        if (_lastZ - PlayerPos < Height)
        {
            _lastZ++;
            if (_lastZ <= TotalHeight)
            {
                for (int i = 0; i < Width; i++)
                {
                    if (!Cells.ContainsKey(i + _lastZ * Width))
                        continue;
                    if (Cells[i + _lastZ * Width].IsAttached)
                        continue;
                    float dx = Cells[i + _lastZ * Width].transform.position.x;
                    string pref = Cells[i + _lastZ * Width].PrefabFloor;
                    if (string.IsNullOrEmpty(pref) || pref == "default" || pref == "null")
                        pref = FloorName;
                    bool isEmpty = false;
                    // "_Empty_" cells still get a standard floor tile, with its renderer hidden.
                    if (pref == "_Empty_")
                    {
                        isEmpty = true;
                        pref = FloorName;
                    }
                    // Tiles start five units below ground and tween up to y 0 over a random 0.5 to
                    // 1.5 seconds. StopMoving runs once, when the tween finishes.
                    var go = PoolManager.Spawn(pref, new Vector3(dx, -5, _lastZ));
                    var tp = go.GetComponent<PoolDespawn>();
                    tp.Cell = Cells[i + _lastZ * Width];
                    tp.StartMoving();
                    if (isEmpty)
                    {
                        go.renderer.enabled = false;
                    }
                    var drop = UnityEngine.Random.Range(0.5f, 1.5f);
                    var tw = TweenPosition.Begin(go, drop, new Vector3(dx, 0, (float)_lastZ));
                    EventDelegate.Add(tw.onFinished, tp.StopMoving, true);
                    // The attached partner spawns as a plain floor tile two units down at its
                    // offset cell, with no tween.
                    if (tp.Cell.HasAttachement)
                    {
                        var offset = tp.Cell.AttachementOffset;
                        dx = Cells[i + (int)offset.x + (_lastZ + (int)offset.y) * Width].transform.position.x;
                        go = PoolManager.Spawn(FloorName, new Vector3(dx, -2, _lastZ + (int)offset.y));
                        tp = go.GetComponent<PoolDespawn>();
                        tp.Cell = Cells[i + (int)offset.x + (_lastZ + (int)offset.y) * Width];
                        tp.StartMoving();
                    }
                }
            }
        }
        // Once the game is over, the monster stops moving.
        if (_isGameOver || BralatraGameManager.IsGameOver)
            return;
        // With MosterSpeed 1, the monster gains one unit of z per second, regardless of the
        // players.
        EnemyPos += MosterSpeed * Time.deltaTime;
        var first = Players.MinElement(pl => pl.position.z);
        var firstTransform = first.position;
        // Catch test: z reaches within 0.8 of the rearmost player and x is within one unit. For
        // example, EnemyPos 9.3 catches a player at z 10, since 9.3 + 0.8 = 10.1.
        if (EnemyPos + 0.8f >= firstTransform.z)
        {
            if (Mathf.Abs(Monster.position.x - firstTransform.x) < 1f)
            {
                _isGameOver = true;
                _monsterAnimator.SetBool("angry", true);
                var player = Players.MinElement(t => t.position.z).parent.GetComponent<MovablePlayer>();
                player.GameOverMonster();
                BralatraGameManager.Instance.OnGameOver(false);
            }
        }
        var mpos = Monster.position;
        mpos.z = EnemyPos;
        // Eases toward the rearmost player's x, the one the catch test above checks.
        mpos.x = Mathf.Lerp(mpos.x, firstTransform.x, Time.deltaTime);
        Monster.position = mpos;
    }

    void LateUpdate()
    {
        if (BralatraGameManager.IsFinished)
            return;
        _cameraTransform.position = _cameraDz + new Vector3(0, 0, PlayerPos);
        // During the intro, the back camera follows the leading player with a small sine jitter of
        // 0.02 units on x and y.
        if (_intro < IntroDuration)
        {
            _intro += Time.deltaTime;
            _backCameraTransform.position = _backCameraDz + new Vector3(Mathf.Sin(Time.time * 11) * 0.020f, Mathf.Sin(Time.time * 20) * 0.020f, PlayerPos);
        }
        else if (_intro < 100)
        {
            // Runs only once, because setting _intro to 1000 keeps both branches false afterwards.
            Messenger.Invoke("RunnerBegin");
            MainCamera.gameObject.SetActive(true);
            BackCamera.gameObject.SetActive(false);
            NGUITools.SetActive(_pauseGameObject, true);
            _intro = 1000f;
        }
    }

    void FixedUpdate()
    {
        if (_isGameOver)
            return;
        if (BralatraGameManager.IsFinished)
            return;
        for (int i = 0; i < Players.Length; i++)
        {
            if (Players[i].parent.GetComponent<MovablePlayer>().Interacting)
                continue;
            // Casts 0.2 units down from 0.1 above the player, so ground must lie within 0.1 below
            // the player's position. Players who are interacting are exempt.
            if (!(Physics.Raycast(Players[i].position + Players[i].up * 0.2f / 2, -Players[i].up, 0.2f)))
            {
                _isGameOver = true;
                var player = Players[i].parent.GetComponent<MovablePlayer>();
                player.GameOverFall();
                BralatraGameManager.Instance.OnGameOver(false);
                var rb = Players[i].GetComponent<Rigidbody>();
                rb.useGravity = true;
                rb.drag = 5;
                // Only the first player found falling is handled, and _isGameOver stops all later
                // steps.
                rb.constraints = RigidbodyConstraints.FreezeRotation;
                break;
            }
        }
    }


}
