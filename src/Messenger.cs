using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Broadcasts parameterless Callbacks by string key. Invoking a key with no listeners does nothing.
/// </summary>
static public class Messenger
{
	// Dictionary of event keys and event delegates.
	static private Dictionary<string, Delegate> eventTable = new Dictionary<string, Delegate>();

	public static void AddListener(string eventType, Callback handler ) {
		lock (eventTable) {
			// if the key isn't already in the dictionary
			if (!eventTable.ContainsKey(eventType)) {
				eventTable.Add(eventType, null);	// add the key, with an empty delegate as the value.
			}
			// add the delegate into the list of delegates associated with a particular key
			eventTable[eventType] = (Callback)Callback.Combine (eventTable[eventType], handler);
		}
	}

	public static void RemoveListener(string eventType, Callback handler) {
		lock (eventTable)
		{
			if(eventTable.ContainsKey(eventType)) {
				// Remove drops the last added copy, and the key is removed once no handler is
				// left.
				eventTable[eventType] = (Callback)Callback.Remove(eventTable[eventType], handler);
				if(eventTable[eventType] == null) {
					eventTable.Remove(eventType);
				}
			}
		}
	}
	
	public static void Invoke(string eventType) {
		Delegate d;
		// This reads without the lock. A delegate is immutable, so listeners changed during a
		// callback do not affect the current call.
		if(eventTable.TryGetValue(eventType, out d)) {
			Callback callback = (Callback)d;
			if(callback != null) {
				callback();
			}
		}
	}
}
