/*
 * Keeps a toggle in sync with the saved "_notify" flag, which defaults to true, and saves each
 * change through OnValChange. With HideIfHaveAttempts set, it hides and disables itself while
 * saved attempts are above zero.
 */
using UnityEngine;

public class nGuiNotify : MonoBehaviour
{
	private UIToggle _toggle;
	private Collider _collider;
	private UIWidget _widget;

	public bool HideIfHaveAttempts;

	private void Awake()
	{
		_toggle = GetComponent<UIToggle>();
		_collider = GetComponent<Collider>();
		_widget = GetComponent<UIWidget>();
	}

	private void OnEnable()
	{
		var ns = new SafeNS("BRALATRA_Obj2");
		SafeNS.Load();
		bool found;
		if (HideIfHaveAttempts)
		{
			var attempts = ns.Get("attempts", out found);
			// A missing value counts as zero attempts, so the widget stays visible.
			if (!found)
				attempts = 0;
			_collider.enabled = attempts <= 0;
			_widget.alpha = attempts > 0 ? 0f : 1f;
		}

		var notify = ns.Get<bool>("_notify", out found);
		if (!found)
			notify = true;
		_toggle.value = notify;
	}

	public void OnValChange()
	{
		var ns = new SafeNS("BRALATRA_Obj2");
		SafeNS.Load();
		ns.Set<bool>("_notify", _toggle.value);
		SafeNS.Save();
	}
}
