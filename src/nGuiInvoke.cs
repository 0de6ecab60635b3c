/*
 * Runs one configured action when NGUI delivers the input event chosen in InvokeOn to this object,
 * or on enable if InvokeOnEnable is set. Each event handler calls Do only when its event matches
 * InvokeOn. DoNotInvoke matches no handler, so Do then runs only from OnEnable or from an outside
 * call. Do tries its actions in a fixed order and stops at the first one that applies.
 */
using UnityEngine;

// ReSharper disable once CheckNamespace
public class nGuiInvoke : MonoBehaviour
{
	public enum EventType
	{
		DoNotInvoke,
		OnHover,
		OnPress,
		OnSelect,
		OnClick,
		OnDrag,
		OnDrop,
		OnInput,
		OnTooltip,
		OnScroll,
		OnKey,
	}
	public EventType InvokeOn = EventType.OnClick;
	public bool InvokeOnEnable;

	public GameObject TargetObject;
	public MonoBehaviour TargetBehaviour;
	public bool SetActive;
	public bool NewActivState;



	public string MethodName;
	public string Parametr;
	public bool UseMessenger;

	private void OnEnable()
	{
		if (InvokeOnEnable)
			Do();
	}

	/// <summary>
	/// Order of precedence: SetActive with TargetObject, then SetActive with TargetBehaviour, then
	/// a named call on TargetObject. If SetActive is set but both targets are null, the method-call
	/// branches run instead.
	/// </summary>
	public void Do()
	{
		if(enabled == false)
			return;
		if (TargetObject != null && SetActive)
		{
			NGUITools.SetActive(TargetObject, NewActivState);
			return;
		}

		if (TargetBehaviour != null && SetActive)
		{
			TargetBehaviour.enabled = NewActivState;
			return;
		}

		if (TargetObject != null && string.IsNullOrEmpty(MethodName) == false)
		{
			// An empty Parametr selects the parameterless call; any other string is passed as the
			// single argument.
			if (string.IsNullOrEmpty(Parametr))
			{
				if (UseMessenger)
					Messenger.Invoke(MethodName);
				else
					TargetObject.SendMessage(MethodName, SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				if (UseMessenger)
					Messenger<string>.Invoke(MethodName, Parametr);
				else
					TargetObject.SendMessage(MethodName, Parametr, SendMessageOptions.DontRequireReceiver);
			}
			return;
		}
		// Without TargetObject only the Messenger route remains, so with UseMessenger off nothing
		// happens here.
		if (string.IsNullOrEmpty(Parametr))
		{
			if (UseMessenger)
				Messenger.Invoke(MethodName);
		}
		else
		{
			if (UseMessenger)
				Messenger<string>.Invoke(MethodName, Parametr);
		}
	}

	void OnClick()
	{
		if (InvokeOn != EventType.OnClick)
			return;
		Do();
	}
	void OnHover()
	{
		if (InvokeOn != EventType.OnHover)
			return;
		Do();
	}
	void OnPress()
	{
		if (InvokeOn != EventType.OnPress)
			return;
		Do();
	}
	void OnSelect()
	{
		if (InvokeOn != EventType.OnSelect)
			return;
		Do();
	}
	void OnDrag()
	{
		if (InvokeOn != EventType.OnDrag)
			return;
		Do();
	}
	void OnDrop()
	{
		if (InvokeOn != EventType.OnDrop)
			return;
		Do();
	}
	void OnInput()
	{
		if (InvokeOn != EventType.OnInput)
			return;
		Do();
	}
	// ReSharper disable once UnusedMember.Local
	// ReSharper disable once InconsistentNaming
	void OnTooltip()
	{
		if (InvokeOn != EventType.OnTooltip)
			return;
		Do();
	}
	void OnScroll()
	{
		if (InvokeOn != EventType.OnScroll)
			return;
		Do();
	}
	void OnKey()
	{
		if (InvokeOn != EventType.OnKey)
			return;
		Do();
	}
}
