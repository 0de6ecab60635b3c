/*
 * Drives one bonus button (freeze time, speed up or show path) during a level. It shows the stored
 * count, spends one on click to start the bonus, and dims and blocks itself while that bonus is
 * running. Counts are kept in the "BRALATRA_Obj2" store under the bonus type's name. A
 * non-tutorial button also listens for its type's launch message, which a tutorial button
 * broadcasts on click, so both end up in the real OnClick. The show-path bonus runs PathBonus,
 * which places footstep objects along every path of the game manager, one step every 0.2 s, and
 * resets the button when done or cancelled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Vellatix;
using UnityEngine;

public class NguiBonusButton : MonoBehaviour
{
    public bool OnlyShow;
    public bool IsInTutorial;
    public UILabel Label;
    public UISprite Plus;
    public Bonus.BonusType BonusType;
    private int _count;
    /// <summary>
    /// -1 means no trail is running. OnEnable restarts PathBonus while this is 0 or more, for
    /// example when the object was deactivated mid-trail, which stops its coroutines.
    /// </summary>
    private int _pathPointsLeft = -1;
    private UIPanel _thisPanel;
    private BoxCollider _collider;
    private UIWidget _widget;
    private bool _alreadyUsed;
    /// <summary>
    /// The current step index is _pathPointMax - _pathPointsLeft, so it counts 0, 1, … up to
    /// _pathPointMax.
    /// </summary>
    private int _pathPointMax;

    private ParticleSystem _particles;

    private IEnumerator PathBonus()
    {
        // Groups the footsteps of one run under a new object; a restart after re-enabling creates
        // another one and resets the side and rotation arrays.
        Transform par = new GameObject("Steps").transform;
        var left = new bool[BralatraGameManager.Instance.Path.Length];
        var lstRot = new Vector3[left.Length];
        var skip = false;
        while (_pathPointsLeft >= 0)
        {
            // Clearing _alreadyUsed stops the trail and resets the button.
            if (!_alreadyUsed)
            {
                _pathPointsLeft = -1;
                UpdateButton();
                yield break;
            }
            
            if (!skip)
            {
                int j = -1;
                foreach (var jag in BralatraGameManager.Instance.Path)
                {
                    j++;
                    var i = _pathPointMax - _pathPointsLeft;
                    // Shorter paths stop getting steps once the index passes their last point,
                    // while longer paths continue.
                    if (i >= jag.Vector3S.Length) continue;
                    var o = String.Format("Pathway/FootStep{0}", jag.Color).InstantiateResource().transform;
                    o.parent = par;
                    o.position = jag.Vector3S[i];
                    // The last point has no next point to face, so it reuses the rotation of the
                    // previous step on that path.
                    if (i >= jag.Vector3S.Length - 1)
                    {
                        o.localEulerAngles = lstRot[j];
                    }
                    else
                    {
                        o.LookAt(jag.Vector3S[i + 1]);
                        lstRot[j] = o.localEulerAngles;
                    }
                    // Steps alternate sides on each path: first +0.05 along right with a mirrored
                    // scale, then -0.05 unmirrored, and both are raised 0.05 along up.
                    o.localPosition += o.right * (left[j] ? -0.05f : 0.05f) + o.up * 0.05f;
                    if (!left[j]) o.localScale = new Vector3(-1, 1, 1);
                    left[j] = !left[j];
                }
            }
            _pathPointsLeft--;
            
            yield return new WaitForSeconds(0.2f);
        }

        // Once the trail finishes, clearing _alreadyUsed and broadcasting "UpdtBonus" makes
        // UpdateButton report the bonus as idle again.
        _alreadyUsed = false;
        Messenger.Invoke("UpdtBonus");
    }

    private void Awake()
    {
        _thisPanel = NGUITools.FindInParents<UIPanel>(transform);
        _widget = GetComponent<UIWidget>();
        _collider = GetComponent<BoxCollider>();
        _particles = GetComponentInChildren<ParticleSystem>();

        if (_particles != null)
        {
            _particles.Stop();
            _particles.Clear();
        }

    }
    private void OnEnable()
    {
        // In scenes whose lower-cased name contains "r", the button is hidden with zero alpha and
        // returns before registering listeners or reading its count.
        if (Application.loadedLevelName.ToLowerInvariant().Contains("r"))
        {
            _widget.alpha = 0;
            return;
        }

        Messenger.AddListener("UpdtBonus", UpdateButton);
        if (!IsInTutorial)
        {
            switch (BonusType)
            {
                case Bonus.BonusType.FreezeTime:
                    Messenger.AddListener("LaunchFreezeBonus", OnClick);
                    break;
                case Bonus.BonusType.SpeedUp:
                    Messenger.AddListener("LaunchSpeedupBonus", OnClick);
                    break;
                case Bonus.BonusType.ShowPath:
                    Messenger.AddListener("LaunchPathBonus", OnClick);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        UpdateButton();

        var safe = new SafeNS("BRALATRA_Obj2");
        SafeNS.Load();
        bool exists;
        // The generic argument is inferred as int from _count. A missing key counts as 0, and a
        // tutorial button always shows at least 1.
        _count = safe.Get(BonusType.ToString(), out exists);
        
        if (!exists) _count = 0;
        if (_count == 0 && IsInTutorial) _count = 1;
        // A positive count shows the number and hides the plus sprite; zero shows the plus sprite,
        // and tapping then opens the purchase window.
        if (_count > 0)
        {
            Label.text = String.Format("{0}", _count);
            Plus.alpha = 0;
        }
        else
        {
            Label.text = String.Empty;
            Plus.alpha = 1f;
        }
        if (_pathPointsLeft>=0)
            StartCoroutine("PathBonus");
    }

    private void OnDisable()
    {
        Messenger.RemoveListener("UpdtBonus", UpdateButton);
        if (!IsInTutorial)
        {
            switch (BonusType)
            {
                case Bonus.BonusType.FreezeTime:
                    Messenger.RemoveListener("LaunchFreezeBonus", OnClick);
                    break;
                case Bonus.BonusType.SpeedUp:
                    Messenger.RemoveListener("LaunchSpeedupBonus", OnClick);
                    break;
                case Bonus.BonusType.ShowPath:
                    Messenger.RemoveListener("LaunchPathBonus", OnClick);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
    }

    private void UpdateButton()
    {
        // Here "active" means the bonus is currently running: the collider is then disabled and
        // alpha drops to 0.5. OnlyShow forces it false, so the button stays clickable and fully
        // opaque.
        var active = true;
        switch (BonusType)
        {
            case Bonus.BonusType.FreezeTime:
                 active = nGuiProgressbar.FreezeTime > 0;
                break;
            case Bonus.BonusType.SpeedUp:
                active = BralatraGameManager.SpeedUpTime > 0;
                break;
            case Bonus.BonusType.ShowPath:
                // The path bonus counts as running while steps remain, or until PathBonus finishes
                // and clears _alreadyUsed.
                active = _pathPointsLeft > 0 || _alreadyUsed;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        if (OnlyShow) active = false;
        
        _collider.enabled = !active;
        _widget.alpha = active ? 0.5f : 1;
    }

    private void OnClick()
    {
        // A tutorial button spends nothing; it only broadcasts its type's launch message, which
        // non-tutorial buttons handle as their own click.
        if (IsInTutorial)
        {
            switch (BonusType)
            {
                case Bonus.BonusType.FreezeTime:
                    Messenger.Invoke("LaunchFreezeBonus");            
                    break;
                case Bonus.BonusType.SpeedUp:
                    Messenger.Invoke("LaunchSpeedupBonus");            
                    break;
                case Bonus.BonusType.ShowPath:
                    Messenger.Invoke("LaunchPathBonus");            
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return;
        }
        
        // With no bonuses left, or when only showing, the purchase window for this type opens
        // instead of a bonus being used.
        if (_count == 0 || OnlyShow)
        {
            BralatraGenericDonate.Instance.Show(_thisPanel, BonusType);
            return;
        }
        if (OnlyShow) return;

        _count--;
        if (_count < 0) _count = 0;
        if (_count > 0)
        {
            Label.text = String.Format("{0}", _count);
            Plus.alpha = 0;
        }
        else
        {
            Label.text = String.Empty;
            Plus.alpha = 1f;
        }
        var safe = new SafeNS("BRALATRA_Obj2");
        SafeNS.Load();
        // The reduced count is written and saved at once, before the bonus starts.
        safe.Set<int>(BonusType.ToString(), _count);
        SafeNS.Save();
        switch (BonusType)
        {
            case Bonus.BonusType.FreezeTime:
                // The timed bonuses only set their timers to 10; UpdateButton treats any value
                // above 0 as running.
                nGuiProgressbar.FreezeTime = 10;
                break;
            case Bonus.BonusType.SpeedUp:
                BralatraGameManager.SpeedUpTime = 10;
                break;
            case Bonus.BonusType.ShowPath:
                if (BralatraGameManager.Instance.Path == null || BralatraGameManager.Instance.Path.Length == 0)
                {
                    Debug.LogError(String.Format("No path defined for level \"{0}\"", Application.loadedLevelName));
                    break;
                }
                // Takes the longest path's point count minus one: for paths of 5 and 3 points this
                // is 4, so steps 0 to 4 are placed.
                _pathPointsLeft = BralatraGameManager.Instance.Path.Max(lst => lst.Vector3S.Length) - 1;
                _pathPointMax = _pathPointsLeft;
                _alreadyUsed = true;
                StartCoroutine("PathBonus");
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        if (_particles != null)
        {
            _particles.Play();
        }
        UpdateButton();
        
        var div = new Dictionary<string, string>(2);
        div.Add("Level", Application.loadedLevelName);
        // Splits the scene name on 'r' and '-' with empty pieces dropped and takes the first
        // piece; for a name like "r2-5" that is "2".
        div.Add("Chapter", Application.loadedLevelName.Split(new char[] {'r', '-'} ,StringSplitOptions.RemoveEmptyEntries)[0]);
        FlurryAndroid.logEvent(string.Format("Bonus used {0}", BonusType), div);
    }

    public void OnLevelLoaded()
    {
        if (BonusType == Bonus.BonusType.ShowPath)
        {
            StopAllCoroutines();
            _alreadyUsed = false;
            // The stopped trail can no longer reset the button; an inactive one resets in OnEnable.
            _pathPointsLeft = -1;
            if (gameObject.activeInHierarchy) UpdateButton();
        }
    }
}
