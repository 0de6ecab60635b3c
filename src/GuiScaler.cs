/*
 * Every frame, including in the editor, scales the target uniformly by the widget width over
 * ReferenceWidth, so width 320 gives 0.5.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GuiScaler : MonoBehaviour
{
	public Transform TargetTransform;

	public float ReferenceWidth = 640f;

	private UIWidget _widget;

	private void Awake()
	{
		_widget = gameObject.GetComponent<UIWidget>();
	}

	void Update()
	{
		var scale = _widget.width / ReferenceWidth;
		TargetTransform.localScale = new Vector3(scale, scale, scale);
	}
}
