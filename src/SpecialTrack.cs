/*
 * A running track that pushes whatever lies on it along its forward axis. OnTriggerStay adds force
 * scaled by mass and speed each frame. OnTriggerExit at the far end gives a leaving body a short
 * push: players get an external velocity, and other rigidbodies a BralatraApplyForce. SwitchState
 * stops or starts the collider and animation, with PlayOnAwake deciding which value means stopped.
 */
using System;
using System.IO;

using UnityEngine;

public class SpecialTrack : BralatraSpecial, ISwitchable
{
    public enum RunningTrackSpeed
    {
        Slow,
        Fast
    }
    private Transform _transform;
    [HideInInspector]
    public RunningTrackSpeed Speed = RunningTrackSpeed.Slow;
    public bool PlayOnAwake = true;
    private Animation _animation;
    private Collider _collider;
    private bool _stopped;

    private void Awake()
    {
        _transform = transform;
        _collider = _transform.GetComponentInChildren<Collider>();
        _animation = _transform.GetComponentInChildren<Animation>();
        // With PlayOnAwake true this leaves the track running; with it false, false means stopped.
        SwitchState = false;
    }

    public override GameObject GetPrefab()
    {
        var go = Resources.Load(string.Format("Misc/NewRunningTrack{0}", Speed), typeof(GameObject)) as GameObject;
        if (go == null)
        {
            throw new FileNotFoundException(string.Format("Misc/NewRunningTrack{0}", Speed));
        }
        return go;
    }

    public override void Setup()
    {
        var g = transform.GetChild(0).gameObject;
        g.name = string.Format("RunningTrack{0}", Speed);
        g.transform.localPosition = new Vector3(0f, 0f, 0f);
        var e = g.transform.localEulerAngles;
        e.y = 90;
        g.transform.localEulerAngles = e;
        // In runner mode the components are cached again once the prefab child is in place.
        if (BralatraGameManager.IsRunner)
        {
            Awake();
        }
    }

    public override void Init()
    {
    }

    private void OnTriggerExit(Collider other)
    {
        if (_stopped)
        {
            return;
        }
        var isPlayerExit = other.gameObject.layer == 2;
        var fastTrack = Speed == RunningTrackSpeed.Fast;
        var exitPoint = _transform.InverseTransformPoint(other.transform.position);
        // Only exits through the front end count: local z at least 0.32 and x within ±0.3. Leaving
        // by the sides or back gives no push.
        if (exitPoint.z < 0.32f || exitPoint.x <= -0.3f || exitPoint.x >= 0.3f)
        {
            return;
        }
        if (isPlayerExit)
        {
            var pl = NGUITools.FindInParents<MovablePlayer>(other.attachedRigidbody.transform);
            pl.ExternalVelocity = _transform.forward * 0.003f;
            pl.ExtVeloDuration = fastTrack ? 1.45f : 0.45f;
            if (BralatraGameManager.IsRunner)
            {
                pl.ExtVeloDuration *= 1;
                // Runner mode makes the push five times stronger, and the duration stays the same.
                pl.ExternalVelocity *= 5;
            }
            return;
        }
        var applyForce = other.attachedRigidbody.GetComponent<BralatraApplyForce>();
        if (applyForce == null)
        {
            applyForce = other.attachedRigidbody.gameObject.AddComponent<BralatraApplyForce>();
        }
        // Duration here is a distance, since BralatraApplyForce counts movement: 0.3 units on a
        // slow track and 1.3 on a fast one, halved for names containing shar or ball.
        applyForce.Duration = fastTrack ? 1.3f : 0.3f;
        if (other.name.ToLowerInvariant().Contains("shar") || other.name.ToLowerInvariant().Contains("ball"))
        {
            applyForce.Duration /= 2;
        }
        applyForce.Force = _transform.forward * 1.7f;
        // Reset restarts the distance count so that a reused component pushes again.
        applyForce.Reset();
    }

    private void OnTriggerStay(Collider other)
    {
        if (_stopped)
        {
            return;
        }
        const float k = 10;
        // For mass 1 on a slow track the force is 3000 × 0.1 × 10 = 3000 × deltaTime per frame; a
        // fast track uses 13.5 instead of 10.
        float koof = other.attachedRigidbody.mass / k;
        other.attachedRigidbody.AddForce(_transform.forward * Time.deltaTime *  3000 * koof * (Speed == RunningTrackSpeed.Fast ? 13.5f : 10 ));
    }

    public bool SwitchState
    {
        get
        {
            return _stopped;
        }
        set
        {
            // The getter returns _stopped itself, so with PlayOnAwake false it reads the opposite
            // of what was set.
            _stopped = PlayOnAwake ? value : !value;
            if (_collider != null)
            {
                _collider.enabled = !_stopped;
            }
            if (_animation != null)
            {
                _animation.enabled = !_stopped;
            }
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
        get { return string.Format("{0} Track on {1}", Speed, transform.parent.name); }
    }
}
