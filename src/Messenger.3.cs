/*
 * Maps event names to combined delegates, so every listener added under a name receives the two
 * typed arguments passed to Invoke. Each closed pairing of T and U has its own static table, and
 * adding or removing a listener locks that table.
 */
using System;
using System.Collections.Generic;
 
public static class Messenger <T, U>
{ 
    private static Dictionary<string, Delegate> eventTable = new Dictionary<string,Delegate>();
 
    //adding listener
    public static void AddListener(string eventType, Callback<T, U> handler)
    {
        lock(eventTable) {    
		if (!eventTable.ContainsKey(eventType))
		{
			eventTable.Add(eventType, null);
		}
    
		// The + combines delegates, so a handler added twice runs twice per Invoke.
		eventTable[eventType] = (Callback<T, U>)eventTable[eventType] + handler;
        }
    }

    //removing listener
    public static void RemoveListener(string eventType, Callback<T, U> handler)
    {
        lock(eventTable) {    
		if (eventTable.ContainsKey(eventType))
		{                 
			eventTable[eventType] = (Callback<T, U>)eventTable[eventType] - handler; 
                     
			// Subtracting the last handler yields null, and the key is then removed.
			if (eventTable[eventType] == null)
			{
                      		eventTable.Remove(eventType);
			}
		}
        }
    }
    
    //invoke
    public static void Invoke(string eventType, T arg1, U arg2)
    {
	Delegate d;
	if (eventTable.TryGetValue(eventType, out d))
	{ 
		Callback<T, U> callback = (Callback<T, U>)d;

		if (callback != null)
		{
                     
			callback(arg1, arg2);
		}
	}
    }
}
