/*
 * Polls the player's Facebook app requests, filters and de-duplicates them, shows their count on a
 * badge and opens the message panel with them. Update queries the Graph API every 15 seconds of
 * real time while logged in and online, and GetApprequestsHandler fills the static appRequests.
 * When the panel is accepted, nGuiMessages sets JustAccepted and fires UpdtMsgs, which restarts
 * Enable. Enable then acts on each ticked message and deletes its request on the server.
 * AwaitingRequests counts deletions still unanswered, and both polling and the handler wait while
 * it is above zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Prime31;
using UnityEngine;

public class nGuiMessageButton : MonoBehaviour
{
	/// <summary>
	/// This count can dip below zero for a moment when a deletion answers before Enable adds its
	/// total. For example, with two accepted and one answered early, the count goes to -1, then +2
	/// gives 1.
	/// </summary>
	private int _awaitingRequests;
	/// <summary>
	/// Static and only ever set true in this class, so Show is called automatically at most once
	/// per run.
	/// </summary>
	private static bool _showed;
	public UIPanel ChapterSelectorPanel;
	public UIPanel ThisPanel;
	public UIPanel MessagePanel;
	public UILabel Label;
	public static bool CanShow = true;

	public UISprite Sprite;
	public Collider Collider;

	private int AwaitingRequests
	{
		get { return _awaitingRequests; }
		set { _awaitingRequests = value; }
	}

	private static AppRequest[] appRequests;
	float _t;

	private void Update()
	{
		// RealTime.deltaTime is NGUI's unscaled frame time, so polling continues while timeScale
		// is zero.
		_t += RealTime.deltaTime;
		if (_t < 15f)
			return;
		_t = 0f;
		if (AwaitingRequests != 0)
			return;

		if (BralatraFacebook.LoggedIn)
			if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork || Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
			{
				if (FacebookAndroid.isSessionValid())
				{
					Facebook.instance.graphRequest("me/apprequests", GetApprequestsHandler);
				}
			}
	}

	void OnDisable()
	{
		FacebookManager.dialogCompletedWithUrlEvent -= FacebookManagerOnDialogCompletedWithUrlEvent;
		FacebookManager.dialogFailedEvent -= FacebookManagerOnDialogFailedEvent;
		Messenger.RemoveListener("UpdtMsgs", DoUpdate);
	}

	private void DoUpdate()
	{
		StopAllCoroutines();
		StartCoroutine("Enable");
	}

	private void OnEnable()
	{
		Messenger.AddListener("UpdtMsgs", DoUpdate);
		StopAllCoroutines();
		StartCoroutine("Enable");
	}

	/// <summary>
	/// Acts only in scenes whose name contains "menu", ignoring case; elsewhere the badge is left
	/// as it is.
	/// </summary>
	IEnumerator Enable()
	{
		if (!Application.loadedLevelName.ToLowerInvariant().Contains("menu"))
			yield break;
		if (BralatraFacebook.LoggedIn)
		{
			// Removed first, so repeated UpdtMsgs runs keep one subscription for OnDisable to remove.
			FacebookManager.dialogCompletedWithUrlEvent -= FacebookManagerOnDialogCompletedWithUrlEvent;
			FacebookManager.dialogFailedEvent -= FacebookManagerOnDialogFailedEvent;
			FacebookManager.dialogCompletedWithUrlEvent += FacebookManagerOnDialogCompletedWithUrlEvent;
			FacebookManager.dialogFailedEvent += FacebookManagerOnDialogFailedEvent;

			if (nGuiMessages.Messages != null && nGuiMessages.Messages.Length > 0)
			{
				if (nGuiMessages.JustAccepted)
				{
					// Messages[i] must describe appRequests[i]; Show builds the message array from
					// appRequests in the same order.
					for (int i = 0; i < nGuiMessages.Messages.Length; i++)
					{
						if (!nGuiMessages.Messages[i].Result)
							continue;
						// GetApprequestsHandler filters out Invalid and Ticket, so the three cases
						// below cover every type appRequests can hold.
						switch (appRequests[i].Type)
						{
							case AppRequest.RequestType.ExtraAttempt:
								// The request is deleted on the server; any answer, failed or
								// not, counts one awaited deletion as done.
								Facebook.instance.graphRequest("/" + appRequests[i].Id, HTTPVerb.DELETE, (e, o) =>
								{
									AwaitingRequests--;
									Prime31.Utils.logObject(o);
								});
								nGuiAttempt.AttemptAdd(1, true);
								break;
							// Answers an attempt request by sending an ExtraAttempt request back
							// to its sender, then deletes the original.
							case AppRequest.RequestType.AttemptRequest:
								var dic = new Dictionary<string, string>();
								dic.Add("message", string.Format(I2.Loc.ScriptLocalization.code_msg_bulb_get, BralatraFacebook.Name));
								dic.Add("data", AppRequest.RequestType.ExtraAttempt.ToString());
								dic.Add("to", appRequests[i].FromId);
								dic.Add("frictionless", "1");
								FacebookAndroid.showDialog("apprequests", dic);
								Facebook.instance.graphRequest("/" + appRequests[i].Id, HTTPVerb.DELETE, (e, o) =>
								{
									AwaitingRequests--;
									Prime31.Utils.logObject(o);
								});
								break;
							// Same pattern for tickets: a Ticket request goes back to the sender,
							// and the original is deleted.
							case AppRequest.RequestType.TicketRequest:
								var dict = new Dictionary<string, string>();
								dict.Add("message", string.Format(I2.Loc.ScriptLocalization.code_msg_ticket, BralatraFacebook.Name));
								dict.Add("data", AppRequest.RequestType.Ticket.ToString());
								dict.Add("to", appRequests[i].FromId);
								dict.Add("frictionless", "1");
								FacebookAndroid.showDialog("apprequests", dict);
								Facebook.instance.graphRequest("/" + appRequests[i].Id, HTTPVerb.DELETE, (e, o) =>
								{
									AwaitingRequests--;
									Prime31.Utils.logObject(o);
								});
								break;
							default:
								throw new ArgumentOutOfRangeException();
						}
					}
					nGuiMessages.JustAccepted = false;
					yield return new WaitForEndOfFrame();
					// Added after the loop: callbacks that finish before this line have already
					// counted themselves down.
					AwaitingRequests += nGuiMessages.Messages.Count(m => m.Result);
					// Keeps only unticked requests, using the index n to pair each request with
					// its message.
					appRequests = appRequests.Where((r, n) => !nGuiMessages.Messages[n].Result).ToArray();
					// With Messages cleared, later Enable runs take the else branch and hide the
					// badge until a poll refills it.
					nGuiMessages.Messages = null;
				}
				// Also reached when Messages is set but was not accepted, as after the panel is
				// closed; the badge then reflects appRequests as they stand.
				if (appRequests.Length > 0)
				{
					Label.text = appRequests.Length.ToString();
					Sprite.alpha = Label.alpha = 1f;
          Collider.enabled = true;
        }
				else
				{
					Sprite.alpha = Label.alpha = 0f;
          Collider.enabled = false;
        }
			}
			else
      {
        Sprite.alpha = Label.alpha = 0f;
        Collider.enabled = false;
      }

			// Refreshes at once unless deletions are pending, in which case the handler would
			// ignore the answer anyway.
			if (AwaitingRequests == 0)
				Facebook.instance.graphRequest("me/apprequests", GetApprequestsHandler);
		}
		else
    {
      Sprite.alpha = Label.alpha = 0f;
      Collider.enabled = false;
    }
	}

	void FacebookManagerOnDialogFailedEvent(P31Error p31Error)
	{
		print(p31Error.message);
	}

	void FacebookManagerOnDialogCompletedWithUrlEvent(string s)
	{
		print(s);
	}

	/// <summary>
	/// Ignores results while deletions are pending, while the chapter selector panel is inactive,
	/// or while the door is opening; a later poll tries again.
	/// </summary>
	private void GetApprequestsHandler(string error, object result)
	{
		if (AwaitingRequests > 0)
			return;
		if (ChapterSelectorPanel.gameObject.activeSelf == false)
			return;
		if (Door.IsOpening)
			return;
		if (error != null)
		{
			Debug.LogError(error);
		}
		else
		{
			// Ticket and unparseable requests never reach the badge or the panel.
			appRequests = AppRequest.ParseAppRequests(result).Where(r => r.Type != AppRequest.RequestType.Invalid && r.Type != AppRequest.RequestType.Ticket).ToArray();

			if (appRequests != null && appRequests.Length > 0)
			{
				// One list per type, in order of each type's first appearance, with each list
				// sorted newest first.
				var lists = appRequests.GroupBy(ar => ar.Type).Select(gr => gr.OrderByDescending(ar => ar.CreationTime).ToList()).ToArray();
				var ns = new SafeNS("BRALATRA_Obj2");
				SafeNS.Load();
				for (int i = 0; i < lists.Length; i++)
				{
					if (lists[i][0].Type != AppRequest.RequestType.AttemptRequest && lists[i][0].Type != AppRequest.RequestType.TicketRequest && lists[i][0].Type != AppRequest.RequestType.ExtraAttempt)
						continue;
					// Walks each list backwards, from oldest to newest, so the stored reference
					// moves forward in time and RemoveAt(j) shifts only entries already visited.
					for (int j = lists[i].Count - 1; j >= 0; j--)
					{
						bool resuult;
						var d = ns.Get<string>(string.Format("last{0}_{1}", lists[i][j].Type, lists[i][j].FromId), out resuult);

						DateTime date;
						if (resuult && !string.IsNullOrEmpty(d))
						{
							var id = ns.Get<string>(string.Format("last{0}_{1}_Id", lists[i][j].Type, lists[i][j].FromId), out resuult);
							// If the stored id is empty or matches this request, the request is
							// kept and nothing is stored.
							if (string.IsNullOrEmpty(id) || id == lists[i][j].Id)
								continue;
							date = DateTime.FromBinary(Convert.ToInt64(d));
						}
						else
						{
							ns.Set<string>(string.Format("last{0}_{1}", lists[i][j].Type, lists[i][j].FromId), lists[i][j].CreationTime.ToBinary().ToString());
							ns.Set<string>(string.Format("last{0}_{1}_Id", lists[i][j].Type, lists[i][j].FromId), lists[i][j].Id);
							continue;
						}
						// A request under 24 hours newer than the stored one is deleted on the
						// server and dropped from the list; otherwise its time and id become the new
						// reference.
						var hours = (lists[i][j].CreationTime - date).TotalHours;
						// For example, a stored request at 10:00 and a new one at 20:00 give 10
						// hours, so the new one is removed. A request 30 hours later, or one older
						// than the stored request, replaces the reference.
						if (hours >= 0 && hours < 24)
						{
							Facebook.instance.graphRequest("/" + lists[i][j].Id, HTTPVerb.DELETE, (s, o) =>
							{
								print(string.Format("Removed duplicated requests: {0}; {1}", s, o));
							});
							lists[i].RemoveAt(j);
						}
						else
						{
							ns.Set<string>(string.Format("last{0}_{1}", lists[i][j].Type, lists[i][j].FromId), lists[i][j].CreationTime.ToBinary().ToString());
							ns.Set<string>(string.Format("last{0}_{1}_Id", lists[i][j].Type, lists[i][j].FromId), lists[i][j].Id);
						}

					}

					// Stored times and ids are written back once per type list.
					SafeNS.Save();
				}

				// Concatenates all lists into the first one; lists is never empty here because
				// appRequests had entries.
				appRequests = lists.Aggregate((l1, l2) =>
				{
					l1.AddRange(l2);
					return l1;
				}).ToArray();
			}


			if (appRequests.Length > 0)
			{
				Label.text = appRequests.Length.ToString();
				Sprite.alpha = Label.alpha = 1f;
        Collider.enabled = true;
      }
			else
			{
				Sprite.alpha = Label.alpha = 0f;
        Collider.enabled = false;
        return;
			}
			if (!_showed && CanShow)
				Show();
		}
	}

	/// <summary>
	/// Builds Messages in appRequests order, which Enable relies on to pair results with requests.
	/// Setting LastPanel to null means closing the panel reopens no other panel.
	/// </summary>
	void Show()
	{
		if (Door.IsOpening)
			return;
		nGuiMessages.Messages = appRequests.Select(r => new nGuiMessages.Message {Text = r.Message, Sprite = r.Type, FromId = r.FromId}).ToArray();
		_showed = true;
		nGuiMessages.LastPanel = null;
		NGUITools.SetActive(MessagePanel.gameObject, true);
	}

	/// <summary>
	/// One app request, as parsed from a Graph API result dictionary.
	/// </summary>
	public struct AppRequest
	{
		public enum RequestType
		{
			Invalid,
			ExtraAttempt,
			AttemptRequest,
			TicketRequest,
			Ticket,
		}

		public string Id;
		public string FromName;
		public string FromId;
		public string Message;
		public RequestType Type;
		public DateTime CreationTime;

		public AppRequest(object input)
		{
			var indict = input as Dictionary<string, object>;
			Id = (string)indict["id"];
			Message = (string)indict["message"];
			var ct = (string)indict["created_time"];
			// Cuts the time zone offset from the last '+' onward, leaving text that the "s"
			// pattern (yyyy-MM-ddTHH:mm:ss) accepts. A value without '+' makes Substring throw.
			ct = ct.Substring(0, ct.LastIndexOf('+'));
			CreationTime = DateTime.ParseExact(ct, "s", CultureInfo.InvariantCulture);

			var from = (Dictionary<string, object>)indict["from"];
			FromName = (string)from["name"];
			FromName = Encoding.Unicode.GetString(Encoding.Unicode.GetBytes(FromName));
			FromId = (string)from["id"];
			try
			{
				// Any failure, such as a missing key, null or an unknown name, gives Invalid;
				// Enum.Parse also accepts numeric strings.
				Type = (RequestType)Enum.Parse(typeof(RequestType), (string)indict["data"]);
			}
			catch
			{
				Type = RequestType.Invalid;
			}
		}

		/// <summary>
		/// Expects a dictionary whose "data" entry is a list, and returns one AppRequest per entry
		/// in the same order.
		/// </summary>
		public static AppRequest[] ParseAppRequests(object input)
		{
			var indict = input as Dictionary<string, object>;
			var arr = indict["data"] as List<object>;
			var count = arr.Count;

			var array = new AppRequest[count];
			for (int i = 0; i < count; i++)
				array[i] = new AppRequest(arr[i]);

			return array;
		}
	}
}
