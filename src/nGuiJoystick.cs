/*
 * Floating on-screen stick: the first touch places the stick base, and the finger's offset from
 * that point sets the static Input vector. Outside the editor the object destroys itself unless
 * the saved inputMode is 1.
 */
using UnityEngine;


public class nGuiJoystick : MonoBehaviour
{
	private UIWidget _base;
	private Transform _transform;
	private float _adjpx;
	private int _fid = -1;


	public UIRoot Root;
	public UIPanel Panel;

	public static Vector2 Input = Vector2.zero;
	
	private void Awake()
	{
		_transform = transform;
		_base = GetComponent<UIWidget>();

		var ns = new SafeNS("BRALATRA_Obj2");
		SafeNS.Load();
		bool found;

		var inp = ns.Get("inputMode", out found);

		if (inp != 1 && !Application.isEditor)
			Destroy(gameObject);
	}

	private void Start()
	{
		_adjpx = Root.pixelSizeAdjustment;
		_transform.localScale = Vector3.one * _adjpx;
	}

	private void OnDisable()
	{
		Input = Vector2.zero;
		_transform.localPosition = new Vector3(-200, -70);
	}

	// ReSharper disable once UnusedMember.Local
	private void Update()
	{

		if (_fid == -1)
		{
			if (FingerGestures.Touches.Count <= 0)
				return;
			_fid = FingerGestures.Touches[0].Index;
            _transform.localPosition = FingerGestures.Touches[0].StartPosition * _adjpx - Panel.GetViewSize() / 2f;
			return;
		}
		if (FingerGestures.GetFinger(_fid).IsDown == false)
		{
			_fid = -1;
			Input = Vector2.zero;
			return;
		}

		var pos = FingerGestures.GetFinger(_fid).Position*_adjpx - Panel.GetViewSize() / 2f;
		pos.x -= _transform.localPosition.x;
		pos.y -= _transform.localPosition.y;
		var r = _base.width*_adjpx/2f;
		var mag = pos.magnitude;

		// Dividing by the larger of radius and distance keeps Input's length at most 1. With
		// radius 50, offset (30,40) gives (0.6,0.8), and offset (15,20) gives (0.3,0.4).
		Input = pos/Mathf.Max(r, mag);
	}
}
