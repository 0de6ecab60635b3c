/*
 * Unlocks a chapter once three tickets are available, either from a saved ticket count or from
 * ticket app requests sent by Facebook friends. OnEnable unlocks at once when the saved count
 * reaches 3. Otherwise it shows the locked view and starts polling me/apprequests, and
 * GetApprequestsHandler with Updater re-polls every 15 seconds while the chapter stays locked.
 * Unlock spends the saved tickets, stores the chapter's flag and sets deleteAll, so the next
 * handler call deletes the ticket requests instead of counting them.
 */
using Prime31;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BralatraUnlockChapter : MonoBehaviour
{
    public GameObject HideGO;
    public UIWidget UnlockWidget;
    public AvatarLoader[] AvatarLoaders;
    public UISprite[] Tickets;
    bool deleteAll;

    [NonSerialized, HideInInspector]
    public int Chapter;

    void Ask()
    {
        var dict = new Dictionary<string, string>();
        dict.Add("message", string.Format(I2.Loc.ScriptLocalization.code_msg_ticket_ask, BralatraFacebook.Name));
        dict.Add("data", nGuiMessageButton.AppRequest.RequestType.TicketRequest.ToString());
        dict.Add("frictionless", "0");
        FacebookAndroid.showDialog("apprequests", dict);
    }

    void Buy()
    {
        BralatraGenericDonate.Instance.Show(GetComponent<UIPanel>(), Bonus.BonusType.Ticket);
    }

    void Play()
    {
        GetComponent<UIPanel>().Hide();
    }

    void OnEnable()
    {
        HideGO.GetComponent<UIWidget>().alpha = 1;
        deleteAll = false;
        // Load refreshes the stored data before Get reads the ticket count; a missing key counts
        // as zero.
        var ns = new SafeNS("BRALATRA_Obj2");
        SafeNS.Load();
        bool isOk;
        var tic = ns.Get(Bonus.BonusType.Ticket.ToString(), out isOk);
        if (!isOk)
        {
            tic = 0;
        }
        Debug.Log("Tickets available: " + tic);
        // Three or more saved tickets unlock without contacting Facebook.
        if (tic >= 3)
        {
            Unlock();
            return;
        }
        var cols = HideGO.GetComponentsInChildren<Collider>();
        foreach (var c in cols)
        {
            c.enabled = true;
        }
        UnlockWidget.alpha = 0;
        UnlockWidget.collider.enabled = false;
        UpdateTickets(tic);
        Facebook.instance.graphRequest("me/apprequests", GetApprequestsHandler);
    }

    void Unlock()
    {
        Debug.Log("Unlocking");
        var ns = new SafeNS("BRALATRA_Obj2");
        SafeNS.Load();
        // The saved tickets are spent, and the flag key embeds the chapter, e.g. Chapter 4 gives
        // _unlckch4.
        ns.Set<int>(Bonus.BonusType.Ticket.ToString(), 0);
        ns.Set<bool>(string.Format("_unlckch{0}",Chapter), true);
        SafeNS.Save();
        var cols = HideGO.GetComponentsInChildren<Collider>();
        foreach (var c in cols)
        {
            c.enabled = false;
        }
        TweenAlpha.Begin(HideGO, 0.5f, 0);
        UnlockWidget.collider.enabled = true;
        TweenAlpha.Begin(UnlockWidget.gameObject, 0.5f, 1);
        Messenger.Invoke(ME.UpdateMap);
        // deleteAll must be set before this request so the handler deletes the remaining ticket
        // requests rather than counting them and polling again.
        deleteAll = true;
        Facebook.instance.graphRequest("me/apprequests", GetApprequestsHandler);
    }

    void UpdateTickets(int c)
    {
        for (int i = 0; i < Tickets.Length; i++)
        {
            // Sprite i shows when the count exceeds i: a count of 2 shows Tickets[0] and
            // Tickets[1], and counts beyond the array show all of them.
            Tickets[i].alpha = (c > i) ? 1 : 0;
        }
    }

    void GetApprequestsHandler(string error, object result)
    {
        print("GetApprequestsHandler error=" + error + "; returned: " + !gameObject.activeSelf);
        // Once the object is inactive the response is dropped and no further poll is scheduled.
        if (!gameObject.activeSelf)
        {
            return;
        }
        if (error != null)
        {
            Debug.LogError(error);
        }
        else
        {
            var list = nGuiMessageButton.AppRequest.ParseAppRequests(result).Where((r) => r.Type == nGuiMessageButton.AppRequest.RequestType.Ticket).ToArray();
            Debug.Log("Tickets from friends BEFORE: " + list.Length);
            Debug.Log("DEL ALL Timckets: " + deleteAll);
            if (list != null)
            {
                if (list.Length > 1 || deleteAll)
                {
                    // Requests are grouped by sender, and each group keeps its first entry, or
                    // none under deleteAll; the rest are deleted on Facebook and removed locally.
                    // E.g. sender A with three requests and B with one leave one each, a list of
                    // 2.
                    var deleteDuplicates = list.GroupBy((ar) => ar.FromId).Select((gr) => gr.ToList()).ToArray();
                    for (var i = 0 ; i < deleteDuplicates.Length ; i++)
                    {
                        for (var j = deleteDuplicates[i].Count - 1 ; j >= (deleteAll ? 0 : 1) ; j--)
                        {
                            Facebook.instance.graphRequest("/" + deleteDuplicates[i][j].Id, Prime31.HTTPVerb.DELETE, (s, o) => 
                            {
                                print(string.Format("Removed duplicated tickets: {0}; {1}", s, o));
                                return;
                            });
                            deleteDuplicates[i].RemoveAt(j);
                        }
                    }
                    // Flattens the pruned groups back into one array, so each sender counts at
                    // most once.
                    list = deleteDuplicates.Aggregate(new List<nGuiMessageButton.AppRequest>(), (l1, l2) => { l1.AddRange(l2); return l1;}).ToArray();
                    Debug.Log("Tickets from friends AFTER: " + list.Length);
                }
            }
            if (!deleteAll)
            {
                // Fills three avatar slots, so AvatarLoaders needs at least three entries; unused
                // slots get the silhouette.
                for (int i = 0; i < 3; i++)
                {
                    if (list.Length > i)
                    {
                        AvatarLoaders[i].LoadAvatar(list[i].FromId);
                    }
                    else
                    {
                        AvatarLoaders[i].RestoreSighluete();
                    }
                }
                UpdateTickets(list.Length);
            }
            if (list.Length >= 3)
            {
                // Cancels any pending Updater poll; Unlock issues its own follow-up request with
                // deleteAll set.
                StopAllCoroutines();
                Unlock();
                for (var i = 0 ; i < list.Length; i++)
                {
                    Facebook.instance.graphRequest("/" + list[i].Id, Prime31.HTTPVerb.DELETE, (s, o) => 
                    {
                        print(string.Format("Removed duplicated tickets: {0}; {1}", s, o));
                        return;
                    });
                }
            }
            else if (!deleteAll)
            {
                // Each handler call schedules at most one next poll, and a failed request or the
                // follow-up poll of an unlock ends polling.
                StartCoroutine(Updater());
            }
        }
    }

    /// <summary>
    /// Waits 15 seconds, then re-polls; the handler decides whether to schedule the next wait.
    /// </summary>
    IEnumerator Updater()
    {
        yield return new WaitForSeconds(15);
        Facebook.instance.graphRequest("me/apprequests", GetApprequestsHandler);
    }
}
