/*
 * Runs a switchable door that tweens its first child around Y over one second. When the object is
 * selected in the editor, it draws a cyan triangle over the swing area.
 */
using UnityEngine;

public class InteractiveDoorRotating : MonoBehaviour, ISwitchable
{
	GameObject _go;

	bool _isOpened;

	void Awake()
	{
		_go = transform.GetChild(0).gameObject;
	}

	void OnDrawGizmosSelected()
	{
		var pos = transform.position - transform.forward*0.5f + new Vector3(0,0.1f,0);
		Gizmos.color = Color.cyan;
		Gizmos.DrawLine(pos, pos + transform.forward);
		Gizmos.DrawLine(pos, pos + transform.right);
		Gizmos.DrawLine(pos + transform.right, pos + transform.forward);
	}

	void DoOpenClose()
	{
		if (_isOpened)
			TweenRotation.Begin(_go, 1f, Quaternion.Euler(0, 0, 0));
		else
			TweenRotation.Begin(_go, 1f, Quaternion.Euler(0, 90, 0));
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
			// DoOpenClose reads the old flag before it is overwritten, so opening tweens the child
			// to 90 degrees and closing tweens it back to 0.
			if (_isOpened != value)
				DoOpenClose();

			_isOpened = value;
		}
	}

	public Component SwitchComponent
	{
		get { return this; }
	}

	public string ReadableName
	{
		get { return "Rotating door at '" + name + "' of '" + transform.parent.name + "'"; }
	}

	#endregion
}
