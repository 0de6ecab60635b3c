/*
 * A magnet variant that blows players away along the facing of a swinging head rather than in a
 * circle. Awake forces Inverse on, finds the head three children deep, and stretches the wind
 * child to Radius minus 0.3. Each frame, Update pushes every non-interacting player standing in a
 * narrow strip in front of the head, unless a raycast finds something in the way. It then swings
 * the head back and forth. NoWind stops both the push and the head's animator.
 */
using UnityEngine;

public class SpecialFan : SpecialMagnet {

    public bool NoTurn;

    public float Angle = 30;

    private float _l;
    private float _sign = 1;
    private Transform _head;
    private Animator _anim;

    [SerializeField]
    private bool _noWind;

    [HideInInspector]
    public bool NoWind {
        get { return _noWind; }

        set { 
            _noWind = value;

            if (_anim == null)
            {
                return;
            }

            if (!_noWind)
            {
                _anim.enabled = true;
            }
            else
            {
                _anim.enabled = false;
            }

        }
    }

    private Transform _wind;
    private float _distance;

    protected override void Awake() {
        base.Awake();

        // With Inverse set, direction in Update becomes -forward and the -1 factor turns it back,
        // so players are pushed along the head's forward.
        Inverse = true;

        if (_transform.childCount == 0)
        {
            return;
        }

        _head = _transform.GetChild(0).GetChild(0).GetChild(0);
        _wind = _head.FindChild("wind");
        _anim = _head.GetComponent<Animator>();
        _distance = Mathf.Sqrt(_sqrRadius);

        var scale = _wind.localScale;
        scale.x = _distance - 0.3f;
        _wind.localScale = scale;
        // The tiling matches the stretch: Radius 2 gives scale 1.7, and the texture repeats 1.7
        // times instead of stretching.
        _wind.GetChild(0).renderer.material.SetTextureScale("_MainTex", new Vector2(scale.x, 1));
    }

    void OnEnable()
    {
        if (_anim == null)
        {
            return;
        }
        // The flag is applied again here because the NoWind setter does nothing to the animator
        // before Awake has found it.
        _anim.enabled = !_noWind;
    }

    void Update() {
        if (_head == null)
        {
            return;
        }

        if (NoWind)
        {
            return;
        }

        foreach (var movablePlayer in BralatraGameManager.Instance.MovablePlayers)
        {
            if (movablePlayer.Interacting)
            {
                continue;
            }
            // check if wall is between two objects
            var playerDistance = (_head.position - movablePlayer.AnimatorTransform.position).magnitude;
            if (Physics.Raycast(_head.position + new Vector3(0, 0.5f, 0), _head.forward, playerDistance, -5))
            {
                continue;
            }

            var direction = _head.forward;
            var relativeDiff = _head.InverseTransformPoint(movablePlayer.AnimatorTransform.position);
            if (Inverse)
            {
                direction *= -1;
            }

            // The strip runs from 0.04 to _distance forward and 0.4 to each side. With Radius 2
            // and a player 0.5 ahead, this gives Lerp(Force, 0, 0.25), which is 0.75 of Force per
            // second.
            if (relativeDiff.z < _distance && relativeDiff.z > 0.04f && Mathf.Abs(relativeDiff.x) <= 0.4f)
            {
                movablePlayer.ExternalForce = -1*direction*Mathf.Lerp(Force, 0, relativeDiff.z/_distance)*Time.deltaTime;
            }
        }

        if (NoTurn)
        {
            return;
        }

        _head.localEulerAngles = new Vector3(0, Mathf.LerpAngle(-Angle, Angle, _l));
        // _l moves 0.1 per second, so a sweep from -Angle to Angle takes ten seconds before the
        // sign flips.
        _l += _sign*Time.deltaTime*0.1f;

        if (_l >= 1 || _l <= 0)
        {
            _sign *= -1;
        }
    }

    public override GameObject GetPrefab() {
        var prefab = Resources.Load(string.Format("Misc/Attractor_{0}", "Fan"), typeof (GameObject)) as GameObject;

        if (prefab == null)
            throw new System.IO.FileNotFoundException(string.Format("Misc/Attractor_{0}", "Fan"));

        return prefab;
    }

    public override void Setup() {
        var go = transform.GetChild(0).gameObject;

        go.name = string.Format("Attractor_{0}", "Fan");
        go.transform.localPosition = new Vector3(0, 0.5f, 0);
        go.transform.localEulerAngles = Vector3.zero;
    }

    public override void Init() {
        Awake();
        OnEnable();
    }

    void OnDrawGizmosSelected() {
        var tr = transform;
        if (_head != null)
        {
            tr = _head;
        }

        var offset = new Vector3(0, 0.1f, 0);
        for (var i = -0.4f; i <= 0.4f; i += 0.2f)
        {
            offset = tr.right*i;
            offset.y = 0.1f;
            Gizmos.DrawLine(tr.position + offset, tr.position + tr.forward*Radius + offset);
        }

        offset = tr.right*0.4f;
        offset.y = 0.1f;
        Gizmos.DrawLine(transform.position + offset, transform.position + tr.forward*Radius + offset);
    }
}
