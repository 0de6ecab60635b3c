/*
 * Runs a switchable barrier. A child "Door" swings between 0 and -90 degrees on Y, and a child
 * "Box" collider blocks the way while the barrier is closed. The flare brightness shows the open
 * state, and DoOpenClose also sets the renderer's "_Emis" value. Awake sets the starting pose.
 * SwitchState then compares the requested value with the stored flag, taking InverseState into
 * account, and calls DoOpenClose only when the flag actually changes.
 */
using UnityEngine;

public class InteractiveBarier : MonoBehaviour, ISwitchable
{
	public bool InverseState;

	GameObject _go;
	Collider _collider;
	Material _material;
	LensFlare _flare;

	bool _isOpened;

	void Awake()
	{
		_go = transform.FindChild("Door").gameObject;
		_collider = transform.FindChild("Box").GetComponent<BoxCollider>();
		_material = renderer.material;
		_flare = transform.FindChild("Flare").gameObject.GetComponent<LensFlare>();

		if (InverseState)
		{
			_isOpened = true;
			_collider.enabled = false;
			_go.transform.localRotation = Quaternion.Euler(0, -90, 0);
		}
		_flare.brightness = _isOpened ? 0.79f : 0f;
	}

	void DoOpenClose()
	{
		if (_collider != null)
		{
			_collider.enabled = !_isOpened;

			TweenRotation.Begin(this._go, 1f, Quaternion.Euler(0, !_isOpened ? 0 : -90, 0));
			_material.SetFloat("_Emis", _isOpened ? 1 : 0);
			_flare.brightness = _isOpened ? 0.79f : 0f;
		}
	}

	#region ISwitchable Members

	public bool SwitchState
	{
		get
		{
			return _isOpened;
		}
		set
		{
			// With InverseState set, the stored flag holds the negated request, so a change
			// happens when the two are equal. For example, with InverseState true, _isOpened true
			// and value true, the flag becomes false and the barrier closes.
			if ((InverseState && _isOpened == value) ||
	            (!InverseState && _isOpened != value))
			{
				_isOpened = InverseState ? !value : value;
				DoOpenClose();
			}
		}
	}

	public Component SwitchComponent
	{
		get { return this; }
	}

	public string ReadableName
	{
		get { return "Barrier at '" + transform.parent.name + "'"; }
	}

	#endregion
}
