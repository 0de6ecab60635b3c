/*
 * A pressure button that turns its serialized target's switch on or off. Trigger callbacks feed
 * raw pressed or released values into State. Its setter filters them through the chosen LockType,
 * then moves the button mesh, plays the knock sound, sets the emission and pushes the result to
 * the target. In TimeOut mode Update runs the countdown that later releases the button. GetPrefab
 * and Setup build the visual child, and Awake, which Setup and Init also call, caches that child's
 * parts.
 */
using System;
using System.Linq;
using Vellatix;
using UnityEngine;

public class SpecialButton : BralatraSpecial {
    public enum LockType {
        NoLock,
        LockOn,
        LockOff,
        TimeOut,
        Toggle
    }

    /// <summary>
    /// In Toggle mode this remembers the last raw value, so only a change from released to pressed
    /// flips the state; OnTriggerStay sends true on every physics step.
    /// </summary>
    [SerializeField] private bool _lateState;
    [SerializeField]
    private bool _state;
    public float Timeout = 3;
    private float _t;
    private bool _isCountingDown;
    private Material _material;
    private Transform _buttonGo;
    private AudioSource _knock;

    private Transform _cachedTransform;

    /// <summary>
    /// The target is stored as the component from SwitchComponent so Unity can serialize it; the
    /// getter casts it back and gives null if it isn't an ISwitchable.
    /// </summary>
    public ISwitchable Target {
        get { return _target as ISwitchable; }
        set { _target = value != null ? value.SwitchComponent : null; }
    }

    [SerializeField] private Component _target;

    public bool State {
        get { return _state; }
        set { 
            var oldValue = _state;
            // Outside play mode the value is taken as it is, so changes made in the editor show
            // immediately.
            if (Application.isPlaying)
            {
                switch (Lock)
                {
                    case LockType.NoLock:
                        //没有锁定，按则开，不按则关
                        _state = value;
                        break;
                    case LockType.LockOn:
                        //按下前需要为关，按下后由Off变为On（即按下不可恢复）
                        if (value)
                        {
                            _state = true;
                        }
                        break;
                    case LockType.LockOff:
                        //按下前需要为开，按下后由On变为Off（即按下不可恢复）
                        if (value)
                        {
                            _state = false;
                        }
                        break;
                    case LockType.TimeOut:
                        //按下后开门到一定时间后关闭
                        if (value)
                        {
                            // Each press restarts the full countdown and pauses it, so the timer
                            // only runs once the press ends.
                            _t = Timeout;
                            _state = true;
                            _isCountingDown = false;
                        }
                        else
                        {
                            // A release with time left starts the countdown instead. Update calls
                            // back with false once _t reaches zero, and only then does the state
                            // drop.
                            if (_t <= 0)
                            {
                                _state = false;
                            }
                            else
                            {
                                _isCountingDown = true;
                            }
                        }
                        break;
                    case LockType.Toggle:
                        // Example: raw values true, true, false, true flip the state on the first
                        // and fourth call only.
                        if (value && !_lateState)
                        {
                            _state = !_state;  
                            _lateState = value;
                        }
                        else {
                            _lateState = value;
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else {
                _state = value;
            }

            //状态改后
            if (oldValue != _state)
            {
                if (_buttonGo != null)
                {
                    //修改可点击的状态
                    _buttonGo.localPosition = new Vector3(0, 0, _state ? -0.09f : -0.063f);
                }
                if (_knock != null)
                {
                    _knock.Play();
                }
            }

            // Emission and target are refreshed on every call, even when the state is unchanged.
            if (_material != null)
            {
                _material.SetFloat("_Emis", _state ? 1 : 0);
            }
            if (Target != null)
            {
                Target.SwitchState = _state;
            }
        }
    }

    public int RunnerTargetId { get; set; }

    public LockType Lock = LockType.NoLock;

    void Awake() {
        _cachedTransform = transform;
        if (transform.childCount >= 1)
        {
            _buttonGo = _cachedTransform.GetChild(0).FindChild("btn");
            _material = _buttonGo.renderer.material;
            _knock = transform.GetChild(0).GetComponent<AudioSource>();
        }
    }

    void Update() {
        if (!_isCountingDown || !(_t > 0))
        {
            return;
        }

        _t -= Time.deltaTime;

        // This counts half-seconds left. _t 2.7 gives 5, so the light is off; _t 2.4 gives 4, so
        // it is on. The light therefore blinks every half second until the release.
        int colorAlpha = (int) (_t/0.5f);

        _material.SetFloat("_Emis", colorAlpha%2 == 0 ? 1 : 0);

        if (_t <= 0)
        {
            State = false;
        }
    }

    void OnDrawGizmosSelected()
    {
        if (_target == null)
        {
            return;
        }

        var elif = new Vector3(0, 0.3f, 0);

        Gizmos.color = Color.cyan;
        Gizmos.DrawLine(transform.position, _target.transform.position + elif);
    }

    void OnTriggerStay(Collider col) {
        var component = col.GetComponent<SpecialButtonCanPush>();
        BralatraMovable _movable = col.transform.parent.GetComponent<BralatraMovable>();
        // The button is pressed by any collider whose parent has a BralatraMovable, or by one that
        // carries a SpecialButtonCanPush with CanPushButton set.
        if (_movable == null && (component == null || !component.CanPushButton))
        {
            return;
        }

        State = true;
    }

    void OnTriggerExit(Collider col) {
        var component = col.GetComponent<SpecialButtonCanPush>();
        BralatraMovable _movable = col.transform.parent.GetComponent<BralatraMovable>();
        if (_movable == null && (component == null || !component.CanPushButton))
        {
            return;
        }

        //如果按钮上有Component且为SpecialButtonCanPush则设置State = true
        Collider[] colliders = Physics.OverlapSphere(_cachedTransform.position, 0.28f);
        // Only SpecialButtonCanPush objects count in this check, whatever their CanPushButton
        // value; a BralatraMovable without one does not keep it pressed.
        State = colliders.Any(collider1 => collider1.GetComponent<SpecialButtonCanPush>() != null);
    }

    public override GameObject GetPrefab() {
        var name = "Clear";

        // NoLock loads Misc/ButtonClear, the three latching modes load Misc/ButtonLock, and
        // TimeOut loads Misc/ButtonClock.
        if (Lock == LockType.LockOff || Lock == LockType.LockOn || Lock == LockType.Toggle)
        {
            name = "Lock";
        }
        else if (Lock == LockType.TimeOut)
        {
            name = "Clock";
        }

        GameObject prefab = Resources.Load("Misc/Button" + name, typeof (GameObject)) as GameObject;

        if (prefab == null)
            throw new System.IO.FileNotFoundException("Misc/Button" + name);

        return prefab;
    }

    public override void Setup() {
        var go = transform.GetChild(0).gameObject;

        go.name = "Button";
        go.transform.localPosition = new Vector3(0, 0, 0);
        go.transform.localEulerAngles = new Vector3(-90, 0, 0);

        // Awake runs again so the cached references point into the freshly placed child.
        Awake();
    }

    public override void Init() {
        Awake();
    }
}
