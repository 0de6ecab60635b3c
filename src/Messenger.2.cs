using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each T has its own table, apart from Messenger. Messenger&lt;int&gt; and Messenger&lt;string&gt;
/// never reach each other's listeners, even for the same eventType.
/// </summary>
static public class Messenger<T>
{
	// Dictionary of event keys and event delegates.
	static private Dictionary<string, Delegate> eventTable = new Dictionary<string, Delegate>();

	public static void AddListener(string eventType, Callback<T> handler ) {
		lock (eventTable) {
			// if the key isn't already in the dictionary
			if (!eventTable.ContainsKey(eventType)) {
				eventTable.Add(eventType, null);	// add the key, with an empty delegate as the value.
			}
			// add the delegate into the list of delegates associated with a particular key
			eventTable[eventType] = (Callback<T>)Callback<T>.Combine (eventTable[eventType], handler);
		}
	}

	public static void RemoveListener(string eventType, Callback<T> handler) {
		lock (eventTable)
		{
			if(eventTable.ContainsKey(eventType)) {
				// Only one copy is removed. The key is dropped when none remains.
				eventTable[eventType] = (Callback<T>)Callback<T>.Remove(eventTable[eventType], handler);
				if(eventTable[eventType] == null) {
					eventTable.Remove(eventType);
				}
			}
		}
	}
	
	public static void Invoke(string eventType, T arg1) {
		Delegate d;
		// This runs without the lock. Handlers run in the order they were added.
		if(eventTable.TryGetValue(eventType, out d)) {
			Callback<T> callback = (Callback<T>)d;
			if(callback != null) {
				callback(arg1);
			}
		}
	}
}
