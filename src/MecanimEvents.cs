/*
 * Watches one Animator layer and turns state changes into SendMessage calls on targetReceiver. It
 * sends "On<name>End" when the current state leaves a listed state, and "On<name>Start" when a
 * listed state becomes the next state. Start hashes each entry of EventNames with the layer name
 * and applies the renaming rules. FixedUpdate compares this step's current and next state hashes
 * with the ones from the previous step.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Vellatix;


public class MecanimEvents : MonoBehaviour {
    [SerializeField]
    public string[] rules;											//"Drop=GemDropStart"
    public static string EVENT_PREFIX = "On";
    public static string EVENT_START_POSTFIX = "Start";
    public static string EVENT_END_POSTFIX = "End";

	//	event receiver transform
    public Transform targetReceiver;

    //	animation info
    public int layer;
    public List<string> EventNames;
	public bool Log;

    Dictionary<int, string> Events;

    int lastEvent;
    int nextEvent;
    Animator animator;
    string layerName;

	void Start () {
		animator = GetComponentInChildren<Animator>();
        lastEvent = animator.GetCurrentAnimatorStateInfo(layer).nameHash;
        nextEvent = animator.GetNextAnimatorStateInfo(layer).nameHash;

        layerName = animator.GetLayerName(layer);
        Events = new Dictionary<int, string>();

        // Each name is hashed as "Layer.State" so it matches nameHash. A rule "Dest=Source"
        // renames the event to Dest when Source contains the state name, and the first matching
        // rule wins. For example, "Drop=GemDropStart" turns state "GemDrop" into event "Drop". A
        // rule with no '=' throws.
        foreach (string node in EventNames) {
            int nameHash = Animator.StringToHash(layerName + "." + node);
            string theName = node;
            foreach (string s in rules) {
                string[] spl = s.Split('=');
                string Destination = spl[0];
                string Source = spl[1];
                if (Source.Contains(node)) {
                    theName = Destination;
                    break;
                }
            }
            Events[nameHash] = theName;
		}
	}

	void FixedUpdate () {
        AnimatorStateInfo s = animator.GetCurrentAnimatorStateInfo(layer);
        // The end message uses the previous step's state, so it is sent on the first fixed step
        // after that state stops being current.
        if (s.nameHash != lastEvent) {
            if (Events.ContainsKey(lastEvent)) {
				if (targetReceiver != null)
					targetReceiver.SendMessage(EVENT_PREFIX + Events[lastEvent] + EVENT_END_POSTFIX, SendMessageOptions.DontRequireReceiver);
				if (Log) Debug.Log(Events[lastEvent] + "  --->", animator);
			}
        }

        AnimatorStateInfo s2 = animator.GetNextAnimatorStateInfo(layer);
        // The start message fires as soon as a transition toward a listed state begins, before
        // that state becomes current.
        if (s2.nameHash != nextEvent) {
            if (Events.ContainsKey(s2.nameHash)) {
				if (targetReceiver != null)
					targetReceiver.SendMessage(EVENT_PREFIX + Events[s2.nameHash] + EVENT_START_POSTFIX, SendMessageOptions.DontRequireReceiver);
				// The indent follows the current state's name, none for a state not in EventNames.
				if (Log) Debug.Log(new string(' ', 26 + (Events.ContainsKey(s.nameHash) ? Events[s.nameHash].Length : 0)) + "--->" + Events[s2.nameHash], animator);
			}
        }

        // Both hashes are stored on every step, so each change is reported only once.
        lastEvent = s.nameHash;
        nextEvent = s2.nameHash;
	}
}
