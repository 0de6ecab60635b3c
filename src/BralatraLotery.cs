/*
 * Runs a three-case lottery screen. On enable it resets the cases, destroys the lots from the
 * previous round and asks the server for the time, waiting at most 5 real seconds. The cases
 * become clickable only if the "lotery" timer has expired at that time. Picking a case saves the
 * timer, disables all colliders and starts three MoveLots coroutines: the picked case grants its
 * lots, and the other two only reveal theirs after a 1-second delay. _waitCounter counts the three
 * down, so the back button returns only after every animation ends.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Vellatix;
using I2.Loc;
using UnityEngine;

public class BralatraLotery : MonoBehaviour
{
    /// <summary>
    /// Index 0–2 matches Chose1–Chose3. Each case's parent and grandparent supply the rotation and
    /// position used for the lots.
    /// </summary>
    public Transform[] Cases = new Transform[3];
    private System.Collections.Generic.List<Transform> _lotTransforms = new System.Collections.Generic.List<Transform>();
    public UIPanel ThisPanel;
    [HideInInspector]
    public UIPanel LastPanel;
    public UIWidget Wait;
    public UIWidget Error;
    public UIWidget Later;
    public GameObject Lots;
    public Collider[] Colliders;
    public Collider ColliderBack;
    /// <summary>
    /// Each entry covers a half-open chance range [ChanceMin, ChanceMax) on a 0–100 scale that
    /// GetRandom draws against.
    /// </summary>
    public Lot[] Lot;
    private DateTime? _dateTime;
    private bool _received;
    private bool _wait;
    private int _waitCounter;
    /// <summary>
    /// Reset on each enable. Once a draw contains a None lot, later draws in that round skip None
    /// lots.
    /// </summary>
    private bool _alreadyHaveEmpty;

    void OnEnable()
    {
        _alreadyHaveEmpty = false;
        StartCoroutine("begin");
        nGuiAttempt.SetLoteryNotification();
    }

    IEnumerator begin()
    {
        _wait = false;

        Wait.alpha = 1f;
        Error.alpha = 0f;
        Later.alpha = 0f;

        Cases.ForEach(trr => trr.localRotation = Quaternion.identity);

        if (_lotTransforms != null)
        {
            _lotTransforms.ForEach(lt => Destroy(lt.gameObject));
            // Set to null after destruction; MoveLots creates a new list when it next needs one.
            _lotTransforms = null;
        }

        yield return new WaitForEndOfFrame();

        Colliders.ForEach(c => c.enabled = false);
        ColliderBack.enabled = false;

        yield return new WaitForEndOfFrame();

        _received = false;
        Server.Time(TimeReceived);

        var deltaTime = 0f;
        // RealTime advances even at timeScale 0, so the 5-second timeout also works on a paused
        // game.
        while (!_received && deltaTime < 5f)
        {
            yield return new WaitForEndOfFrame();
            deltaTime += RealTime.deltaTime;
        }

        // A timeout shows Error. A reply within the limit goes to Callback, which also handles a
        // null time.
        if (deltaTime < 5f)
        {
            Callback(_dateTime);
        }
        else
        {
            TweenAlpha.Begin(Error.gameObject, 0.5f, 1f);
            TweenAlpha.Begin(Wait.gameObject, 0.3f, 0f);
        }
    }

    void TimeReceived(string s)
    {
        // The 'T' separator becomes a space, and everything from the last '.' is replaced by "Z",
        // so the fractional seconds are dropped. The string must contain a '.'; without one,
        // LastIndexOf returns -1 and Substring throws.
        s = s.Replace('T', ' ');
        s = s.Substring(0, s.LastIndexOf('.')) + "Z";

        // After the edits the text fits the "u" pattern (date, space, time, 'Z'); "s" is also
        // accepted.
        _dateTime = DateTime.ParseExact(s, new[] {"s", "u"},
            CultureInfo.InvariantCulture, DateTimeStyles.None);
        _received = true;
    }

    void Callback(DateTime? dateTime)
    {
        print("Internet time is: " + dateTime);

        if (dateTime == null)
        {
            TweenAlpha.Begin(Error.cachedGameObject, 0.5f, 1f);
            TweenAlpha.Begin(Wait.cachedGameObject, 0.3f, 0f);
            Lots.Hide();
        }
        else
        {
            TweenAlpha.Begin(Wait.cachedGameObject, 0.3f, 0f);
            // Cases show and become clickable only when the stored "lotery" timer has expired
            // against the server time; otherwise the Later message appears.
            if (TimeActivator.IsTimeExpired("lotery", (DateTime) dateTime))
            {
                Lots.Show();
                Colliders.ForEach(c => c.enabled = true);
            }
            else
            {
                Lots.Hide();
                TweenAlpha.Begin(Later.cachedGameObject, 0.5f, 1f);
            }
        }
    }

    void Close()
    {
        // Closing is ignored while the wait indicator is visible or while lots are still moving.
        if (Wait.alpha > 0f)
            return;

        if (_wait)
            return;

        ThisPanel.Hide();
        LastPanel.Show();
    }

    void Chose1()
    {
        GetRandomItem(0);
    }

    void Chose2()
    {
        GetRandomItem(1);
    }

    void Chose3()
    {
        GetRandomItem(2);
    }

    private void GetRandomItem(int i)
    {
        if (Wait.alpha > 0f)
            return;

        // The round is recorded against the server time before any animation or reward, using
        // _dateTime from the last successful reply.
        TimeActivator.Save("lotery", 1, 0, _dateTime.Value);

        Colliders.ForEach(c => c.enabled = false);
        ColliderBack.enabled = false;
        _wait = true;
        // Three, matching the three MoveLots coroutines started below; each one decrements it
        // once.
        _waitCounter = 3;
        StartCoroutine(MoveLots(i, false, 0));
        if (i == 0)
        {
            StartCoroutine(MoveLots(1, true, 1));
            StartCoroutine(MoveLots(2, true, 1));
        }
        else if (i == 1)
        {
            StartCoroutine(MoveLots(0, true, 1));
            StartCoroutine(MoveLots(2, true, 1));
        }
        else if (i == 2)
        {
            StartCoroutine(MoveLots(0, true, 1));
            StartCoroutine(MoveLots(1, true, 1));
        }
    }

    private IEnumerator MoveLots(int i, bool notApply, float delay)
    {
        // Real time, as in the loops below, so the lots arrive while the game is paused.
        for (float d = 0; d < delay; d += RealTime.deltaTime)
            yield return new WaitForEndOfFrame();

        var tr = Cases[i];
        // Each case draws its own set, so the two shown-only cases reveal contents that the player
        // does not receive.
        var randomLots = GetRandom();

        var lotTransforms = new Transform[randomLots.Length];

        if (_lotTransforms == null)
        {
            _lotTransforms = new System.Collections.Generic.List<Transform>();
        }
        for (var i1 = 0; i1 < randomLots.Length; i1++)
        {
            // The clones start at the case's grandparent position with its parent rotation and are
            // tracked in _lotTransforms for removal on the next enable.
            lotTransforms[i1] = ((GameObject) Instantiate(randomLots[i1].gameObject)).transform;
            lotTransforms[i1].parent = transform;
            lotTransforms[i1].localPosition = tr.parent.parent.localPosition;
            lotTransforms[i1].localRotation = tr.parent.localRotation;
        }
        _lotTransforms.AddRange(lotTransforms);

        // First the case opens to 75° around Y over one real second.
        var targetRot = Quaternion.Euler(0f, 75f, 0);
        var oldRot = tr.localRotation;
        for (float j = 0; j < 1; j += RealTime.deltaTime)
        {
            tr.localRotation = Quaternion.Slerp(oldRot, targetRot, j);
            yield return new WaitForEndOfFrame();
        }

        var dir = tr.parent.parent.right;
        targetRot = Quaternion.Euler(270f, 270f, 0);
        oldRot = tr.parent.localRotation;
        Vector3 targetPos;
        // Granted lots fly to a fixed local point; shown-only lots rise 50 units and move 75 units
        // back from their own case.
        if (!notApply)
        {
            targetPos = new Vector3(0f, -110f, -145f);
        }
        else
        {
            targetPos = tr.parent.parent.localPosition + new Vector3(0, 50f, -75f);
        }
        var oldPos = tr.parent.parent.localPosition;

        // Lots are spread along the case's right axis and centred: with 3 lots, k·70 − 2·35 gives
        // −70, 0 and 70.
        var offset = lotTransforms.Length - 1;
        for (float j = 0; j < 1; j += RealTime.deltaTime)
        {
            float y;
            if (notApply)
            {
                y = j*50f;
                // j advances twice per frame here, so shown-only lots finish in about half a
                // second, rising linearly toward 50.
                j += RealTime.deltaTime;
            }
            else
            {
                // A parabola arc: for cases 0 and 2 it peaks at 40 when j = 0.43 and ends near
                // −122 at j = 1; for case 1 it peaks at 62 when j = 0.37 and ends near −117.
                y = i != 1 ? (-1f*Mathf.Pow(j - 0.43f, 2)*500f + 40f) : (-1f*Mathf.Pow(j - 0.37f, 2)*450f + 62f);
            }

            for (var k = 0; k < lotTransforms.Length; k++)
            {
                lotTransforms[k].localRotation = Quaternion.Slerp(oldRot, targetRot, j);
                var tmp = Vector3.Lerp(oldPos, targetPos + dir*(k*70f - offset*35f), j);
                // The arc height overrides the y value from the Lerp; only x and z follow the
                // straight path.
                tmp.y = y;
                lotTransforms[k].localPosition = tmp;
            }

            yield return new WaitForEndOfFrame();
        }

        _waitCounter--;
        if (!notApply)
        {
            foreach (var randomLot in randomLots)
            {
                var safe = new SafeNS("BRALATRA_Obj2");
                SafeNS.Load();
                bool done;
                // Each granted lot adds one to a counter keyed by its booster type name, None
                // included; a key that is not found yet starts from 0.
                var value = safe.Get<int>(randomLot.BoosterType.ToString(), out done);
                if (!done)
                    value = 0;
                value++;
                safe.Set<int>(randomLot.BoosterType.ToString(), value);
                SafeNS.Save();
            }

            // The granting coroutine waits for the other two before it re-enables Back and clears
            // _wait.
            while (_waitCounter > 0)
                yield return new WaitForEndOfFrame();

            _wait = false;
            ColliderBack.enabled = true;
        }
    }

    /// <summary>
    /// Rolls one number in [0, 100). Every lot whose range contains it is returned, so overlapping
    /// ranges put several lots in one case.
    /// </summary>
    public Lot[] GetRandom()
    {
        var rnd = UnityEngine.Random.Range(0, 100f);

        var ret =
            Lot.Where(
                l => l.ChanceMin <= rnd && l.ChanceMax > rnd && (!_alreadyHaveEmpty || l.BoosterType != Bonus.BonusType.None))
                .ToArray();

        // If no lot matches, for example at a gap in the ranges or when only None lots match after
        // one has been drawn, it rolls again recursively.
        if (ret.Length == 0)
        {
            ret = GetRandom();
        }

        if (!_alreadyHaveEmpty)
        {
            _alreadyHaveEmpty = ret.Count(l => l.BoosterType == Bonus.BonusType.None) > 0;
        }

        return ret;
    }
}
