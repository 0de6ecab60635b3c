/*
 * Keeps time-based cooldowns in SafeNS storage. Save stores a UTC expiry under a key as a DateTime
 * binary string, and IsTimeExpired reports whether that time has passed, clearing the key once it
 * has. As a component, it enables or disables a button's NGUI behaviours and dims its widgets
 * according to its Key's cooldown, checking again on enable and on each UpdateTA message. NistTime
 * asks time.nist.gov's daytime service for the current UTC time and gives null when the device
 * reports no internet.
 */
using UnityEngine;
using System;
using System.Globalization;
using System.Net.Sockets;
using System.IO;

public class TimeActivator : MonoBehaviour {
	
	public string Key;
	
	private UIButtonScale _scale;
	private UIButtonOffset _offset;
	private UIPlaySound   _sound;
	private UIButtonMessage _message;
	private UIWidget[]      _widgets;
	
	private void Awake() {
		_scale = GetComponent<UIButtonScale>();
		_offset = GetComponent<UIButtonOffset>();
		_sound = GetComponent<UIPlaySound>();
		_message = GetComponent<UIButtonMessage>();
		// Children are activated first because GetComponentsInChildren without includeInactive
		// skips inactive objects, so their widgets would be missed.
		NGUITools.SetActiveChildren(gameObject, true);
		_widgets = GetComponentsInChildren<UIWidget>();
	}

	private void OnEnable() {
		Messenger.AddListener("UpdateTA", DoUpdate);
		DoUpdate();
	}
	
	private void OnDisable() {
		Messenger.RemoveListener("UpdateTA", DoUpdate);
	}
	
	private void DoUpdate() {
		bool state = IsTimeExpired(Key);
		if (_scale != null) _scale.enabled = state;
		if (_offset != null) _offset.enabled = state;
		if (_sound != null) _sound.enabled = state;
		if (_message != null) _message.enabled = state;
		foreach (var wg in _widgets) {
			// A button whose cooldown is still running is drawn at half alpha.
			wg.alpha = state ? 1 : 0.5f;
		}
	}
	
	public static bool IsTimeExpired(string key) {
		return IsTimeExpired(key, DateTime.UtcNow);
	}
	
	public static bool IsTimeExpired(string key, DateTime now) {
		var nsSafe = new SafeNS("BRALATRA_Obj2"); 
        SafeNS.Load();
		bool exists;
        string timeBin = nsSafe.Get<string>(key, out exists);
        // A missing or empty value means no cooldown is pending, so the key counts as expired.
        if (!exists || string.IsNullOrEmpty(timeBin)) exists = true;
		else {
			var time = DateTime.FromBinary(Convert.ToInt64(timeBin));
			exists = time <= now;
			if (exists) {
				// Once expired, the key is blanked and saved, so later checks take the empty path
				// without parsing.
				nsSafe.Set<string>(key, string.Empty);
				SafeNS.Save();
			}
		}
        return exists;
	}
	
	public static void Save(string key, int days = 1, int hours = 0) {
		Save(key, days, hours, DateTime.UtcNow);
	}
	
	public static void Save(string key, int days, int hours, DateTime now) {
		var nsSafe = new SafeNS("BRALATRA_Obj2"); 
        SafeNS.Load();
		// The expiry is now plus days and hours: Save(key) at 10:00 UTC expires at 10:00 UTC the
		// next day.
		nsSafe.Set<string>(key, now.AddDays(days).AddHours(hours).ToBinary().ToString());
		SafeNS.Save();
	}
	
	public static void NistTime(System.Action<DateTime?> callback) {
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			if (callback != null) callback(null);
			return;
		}
		
		var client = new TcpClient();
		// Port 13 is the daytime protocol; this lambda runs when the connect completes, on a
		// thread-pool thread.
		client.BeginConnect(
		  "time.nist.gov",
		  13,
		  ar =>
		  {
			if (!client.Connected) {
				client.Close();
				if (callback != null) callback(null);
			} else {
		    client.EndConnect(ar);
		    using (var sr = new StreamReader(client.GetStream()))
		    {
		      var response = sr.ReadToEnd();
		      // Takes the 17 characters from offset 7, the length of the yy-MM-dd HH:mm:ss pattern
		      // parsed next.
		      var utcDateTimeString = response.Substring(7, 17);
		      var time = DateTime.ParseExact(
		        utcDateTimeString,
		        "yy-MM-dd HH:mm:ss",
		        CultureInfo.InvariantCulture,
		        DateTimeStyles.AdjustToUniversal);
		      if (callback != null) callback(time);
		    }
			}
		  },
		  null);
	}
	
	public static DateTime? NistTime() {
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			return null;
		}
		
		// This constructor connects synchronously, blocking the caller until the connection
		// attempt ends.
		var client = new TcpClient("time.nist.gov", 13);
	    if (!client.Connected)
	    {
	      return null;
	    }
	    using (var sr = new StreamReader(client.GetStream()))
	    {
			try {
		      	var response = sr.ReadToEnd();
				print(response);
		      	var utcDateTimeString = response.Substring(7, 17);
		      	var time = DateTime.ParseExact(
		        	utcDateTimeString,
		        	"yy-MM-dd HH:mm:ss",
		        	CultureInfo.InvariantCulture,
		        	DateTimeStyles.AdjustToUniversal);
		      	return time;
			}
			catch {
				return null;
			}
	    }
	}
	
}
