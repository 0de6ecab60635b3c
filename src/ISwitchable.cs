/*
 * A contract exposing a settable switch state, a Component and a readable name.
 */
using UnityEngine;

public interface ISwitchable
{
	bool SwitchState { get; set; }
	Component SwitchComponent { get; }
	string ReadableName { get; }
}
