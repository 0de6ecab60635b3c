/*
 * Drives a heater that glows and burns in a repeating four-phase cycle held in _t, running from 0
 * to four times PulsePeriod. Update advances _t, sets the emission colour, and enables the trigger
 * collider except in the dark phase. OnTriggerStay ends the game once for a player inside while
 * the collider is on. SwitchState pauses the cycle and resets it to dark, and Init reruns Awake
 * once the prefab child exists.
 */
using System;
using System.IO;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class SpecialPulse : BralatraSpecial, ISwitchable
{
    private static readonly Color c1 = new Color(0.68f, 0.12f, 0f, 0f);
    private static readonly Color c0 = new Color(0f, 0f, 0f, 0f);
    public float InitPhase = 0f;
    public float PulsePeriod = 5f;
    public bool RandomPhaseAtStart = false;
    private Collider _collider;
    private Material _material;
    private float _t;
    private bool _isPause;
    private bool _fired;

    public override GameObject GetPrefab()
    {
        var go = Resources.Load("Misc/Tan", typeof(GameObject)) as GameObject;
        if (go == null)
        {
            throw new FileNotFoundException("Misc/Tan");
        }
        return go;
    }

    public override void Setup()
    {
        var g = transform.GetChild(0).gameObject;
        g.name = "Heater";
        g.transform.localPosition = new Vector3(0f, 0f, 0f);
        g.transform.localEulerAngles = Vector3.zero;
    }

    public override void Init()
    {
        Awake();
    }

    private void Awake()
    {
        // Before Setup gives the object its child, nothing is cached, and Update then returns on
        // the null collider.
        if (transform.childCount == 0)
        {
            return;
        }
        _collider = transform.GetChild(0).GetComponent<Collider>();
        _material = transform.GetChild(0).FindChild("heat").renderer.material;
        _t = InitPhase;
        if (RandomPhaseAtStart)
        {
            // A random start anywhere in the full cycle replaces InitPhase.
            _t = UnityEngine.Random.Range(0f, PulsePeriod * 4f);
        }
    }

    private void Update()
    {
        if (
            _isPause
            )
        {
            return;
        }
        if ((UnityEngine.Object)_collider == null)
        {
            return;
        }
        float val = 1;
        // With PulsePeriod 5, heating runs six times faster and goes from 0 to 5 in about 0.83 s,
        // the hot hold takes 5 s, cooling takes 0.83 s and the dark phase 5 s, so one cycle is
        // about 11.7 s.
        if (_t >= 0 && _t < PulsePeriod)
        {
            _t += Time.deltaTime * 6;
            // Clamping to the phase boundary makes the next frame land in the following branch.
            if (_t > PulsePeriod)
            {
                _t = PulsePeriod;
            }
            val = (_t) / PulsePeriod;
            _collider.enabled = true;
        }
        else if (_t >= PulsePeriod && _t < PulsePeriod * 2)
        {
            val = 1;
            _t += Time.deltaTime;
            if (_t > PulsePeriod * 2)
            {
                _t = PulsePeriod * 2;
            }
            _collider.enabled = true;
        }
        else if (_t >= PulsePeriod * 2 && _t < PulsePeriod * 3)
        {
            _t += Time.deltaTime * 6;
            if (_t > PulsePeriod * 3)
            {
                _t = PulsePeriod * 3;
            }
            val = 1f - (_t - 2f * PulsePeriod) / PulsePeriod;
            _collider.enabled = true;
        }
        else if (_t >= PulsePeriod * 3 && _t < PulsePeriod * 4)
        {
            val = 0f;
            _t += Time.deltaTime;
            if (_t > PulsePeriod * 4)
            {
                // Once past four periods, _t wraps to 0 and the next glow begins.
                _t = 0f;
            }
            _collider.enabled = false;
        }
        _material.SetColor("_Emission", Color.Lerp(c0, c1, val));
    }

    private void OnTriggerStay(Collider col)
    {
        if (!_collider.enabled)
        {
            return;
        }
        // _fired is not reset in this class, so only the first burn counts.
        if (_fired)
            return;
        // The player component sits on the parent of the touching collider.
        MovablePlayer pl = col.transform.parent.GetComponent<MovablePlayer>();
        if (pl == null)
        {
            return;
        }
        _fired = true;
        pl.GameOverBurn();
        BralatraGameManager.Instance.OnGameOver(false);
    }

    public bool SwitchState
    {
        get
        {
            return _isPause;
        }
        set
        {
            _isPause = value;
            // Unpausing only clears the flag, and the cycle resumes from 0, heating up first.
            if (!value)
            {
                return;
            }
            _material.SetColor("_Emission", c0);
            _collider.enabled = false;
            _t = 0f;
        }
    }

    public Component SwitchComponent
    {
        get
        {
            return this;
        }
    }

    public string ReadableName
    {
        get { return string.Format("Heater (Pulse) at '{0}'", transform.parent.name); }
    }
}
