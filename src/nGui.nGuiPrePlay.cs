/*
 * Builds a pre-level leaderboard panel. It shows the saved stars for the chosen level, collects
 * the Facebook friend list plus a local "Me" entry, and asks the server for each id's score on
 * that level. It then lays out one cloned row per scored entry in a scroll grid. OnEnable starts
 * the work, or shows an error widget when friends or a connection are missing. The server reply
 * lands in ScoresComplete, which filters and sorts the entries and then starts the DoList
 * coroutine that clones the rows. After a list has been built in a non-menu scene, _alreadyLoaded
 * makes later enables fade the existing rows back in instead of rebuilding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Vellatix.Json;
using UnityEngine;

public class nGuiPrePlay : MonoBehaviour
{
    public UILabel Title;
    public UILabel NameLabel;
    public UILabel ScoreLabel;
    public GameObject ItemGameObject;

    public UIWidget ErrorWidget;
    public UIWidget ErrorNoWiFi;
    public UIWidget ErrorNotAuthorized;
    public UIWidget WaitWidget;
    public UIGrid Grid;

    public UISprite Star1;
    public UISprite Star2;
    public UISprite Star3;

    public nGuiGiftAttempt Gift;

    [HideInInspector]
    public UIPanel LastPanel;
    [HideInInspector]
    public int ChapterN;
    [HideInInspector]
    public int LevelN;

    /// <summary>
    /// Row clones made by DoList. They are destroyed before a rebuild, and on disable except in the
    /// reuse case.
    /// </summary>
    private List<GameObject> _cache = new List<GameObject>();

    /// <summary>
    /// One leaderboard entry. As a value type, any edit made to a copy must be written back into
    /// the list, which ScoresComplete does with _friends[i] = friend.
    /// </summary>
    public struct Friend
    {
        public string Id;
        public string Name;
        public bool Installed;
        public bool NoHS;

        public int CurrentScore;
        public Texture2D Avatar;

        /// <summary>
        /// "id" and "first_name" are read with direct casts, so a missing key or a non-dictionary
        /// input throws. "installed" falls back to false when absent.
        /// </summary>
        public Friend (object input)
        {
            var dict = input as Dictionary<string, object>;
            Id = (string) dict["id"];
            Name = (string) dict["first_name"];
            if (dict.ContainsKey("installed"))
                Installed = (bool) dict["installed"];
            else
                Installed = false;

            CurrentScore = 0;
            NoHS = false;

            Avatar = null;
        }

        /// <summary>
        /// Expects a dictionary whose "data" entry is a list, and builds one Friend per element in
        /// the same order.
        /// </summary>
        public static Friend[] ParseFriends (object input)
        {
            var dict = input as Dictionary<string, object>;
            var dic = dict["data"] as List<object>;
            var count = dic.Count;
            Friend[] ret = new Friend[count];
            for (int i=0; i<count; i++) {
                ret[i] = new Friend(dic[i]);
            }
            return ret;
        }
    }

    /// <summary>
    /// The UIWidget of each cloned row, in list order. Rows fade in through it after a build, and
    /// again on a reused enable.
    /// </summary>
    private List<UIWidget> widgets;

    private SpringPanel _springPanel;
    private UIScrollView _scrollView;
    private UIPanel _thisPanel;

    private void Awake ()
    {
        _thisPanel = GetComponent<UIPanel>();
        _scrollView = Grid.transform.parent.GetComponent<UIScrollView>();
        // The drag-finished callback decides whether a short list springs back to its origin.
        _scrollView.onDragFinished = OnDragFinished;
        _springPanel = _scrollView.GetComponent<SpringPanel>();
    }

    private List<Friend> _friends;
    private bool _alreadyLoaded;

    public bool AlreadyLoaded { get { return _alreadyLoaded; } set { _alreadyLoaded = value; } }

    /// <summary>
    /// Also re-run from the authorization event, so every step here must tolerate running again
    /// while already enabled; the handler is removed first so it stays subscribed once.
    /// </summary>
    private void OnEnable ()
    {
        BralatraFacebook.OnFacebookAuthorized -= BralatraFacebookOnFacebookAuthorized;
        BralatraFacebook.OnFacebookAuthorized += BralatraFacebookOnFacebookAuthorized;
        nGuiMessageButton.CanShow = false;

        // both is true only outside a menu scene after a list was already built. In that case the
        // old rows are shown again and no server call is made, while in a menu scene every enable
        // rebuilds.
        var both = !Application.loadedLevelName.ToLowerInvariant().Contains("menu") && _alreadyLoaded;

        ErrorNoWiFi.alpha = 0;
        ErrorNotAuthorized.alpha = 0;
        ErrorWidget.alpha = 0;
        // The wait spinner shows only when a rebuild is about to happen.
        WaitWidget.alpha = both ? 0 : 1;
        ItemGameObject.GetComponent<UIWidget>().alpha = 0;

        bool found;
        var saveSafe = new SafeNS("BRALATRA_Obj2");
        // Stars are stored per level, e.g. "lvl_2-3_stars" for ChapterN 2 and LevelN 3. A missing
        // key counts as 0, so all three sprites show "star_off".
        var stars = saveSafe.Get(string.Format ("lvl_{0}-{1}_stars",ChapterN,LevelN),out found);
        if (!found) stars = 0;
        if (Star1 != null) Star1.spriteName = stars >= 1 ? "Win_Star" : "star_off";
        if (Star2 != null) Star2.spriteName = stars >= 2 ? "Win_Star" : "star_off";
        if (Star3 != null) Star3.spriteName = stars >= 3 ? "Win_Star" : "star_off";

        if (_friends != null && !both)
        {
            print("Clear");
            _friends.Clear();
        }

       
        if (!both)
        {
            if (BralatraFacebook.IsAuthorized && BralatraFacebook.IsConnectionEstablished && BralatraFacebook.Friends != null)
            {
                // A new list is made from the shared dictionary's values, so adding "Me" and the
                // later filtering leave that dictionary untouched.
                _friends = BralatraFacebook.Friends.Values.ToList();

                string level;
                int ch;
                int l;
                // In a game scene the level comes from the loaded scene's name. In a menu, the
                // ChapterN and LevelN set on this panel are used.
                if (!Application.loadedLevelName.ToLowerInvariant().Contains("menu"))
                {
                    int chapter;
                    int leveln;
                    BralatraSwithPanelOnLoad.Instance.LevelInfo.GetSceneParams(Application.loadedLevelName, out chapter, out leveln);
                    level = string.Format("{0}-{1}", chapter, leveln);
                    ch = chapter;
                    l = leveln;
                }
                else
                {
                    level = string.Format("{0}-{1}", ChapterN, LevelN);
                    ch = ChapterN;
                    l = LevelN;
                }

                // Local high score for the level. NoHS on the "Me" entry records that none was
                // saved, and ScoresComplete clears it if the server has a score.
                var hscore = saveSafe.Get<double>(string.Format("lvl_{0}_hs",level),out found);
                if (!found)
                    hscore = 0;

                _friends.Add(new Friend
                {
                    Id = BralatraFacebook.Id,
                    Installed = true,
                    Name = "Me",
                    CurrentScore = (int)hscore,

                    NoHS = !found
                });

               

                // Every id, the player's own included, is sent in one request, and the reply goes
                // to ScoresComplete.
                Server.Scores(level, _friends.Select(f => f.Id).ToArray(), ScoresComplete);

                if (!string.IsNullOrEmpty(BralatraFacebook.Id))
                {
                    // Only a positive local high score is reported.
                    if (hscore>0)
                        Server.ScoreReport(BralatraFacebook.Id, BralatraFacebook.Name, ch, l, (int)hscore,b=>
                        {
                            print("Score posted: "+b);
                        });
                    Server.Login(BralatraFacebook.Id, (js)=>
                    {
                        print(string.Format("Logged to server: "+js.GetInt("count",0)));
                    });
                }
            }
            else
            {
                // Reached when the player is not authorized, there is no connection, or no friend
                // list exists yet.
                Error();
            }

            if (_cache.Count > 0)
            {
                foreach (var z in _cache)
                {
                    Destroy(z);
                }
                _cache.Clear();
            }
        }
        else 
        {
            // Reuse path: the rows from the last build are still in place and only get their alpha
            // back.
            for (int i=0; i<widgets.Count; i++)
            {
                widgets[i].alpha = 1;
            }
        }
    }

    void OnDisable ()
    {
        BralatraFacebook.OnFacebookAuthorized -= BralatraFacebookOnFacebookAuthorized;
        // Rows are kept only in the reuse case, so that a later enable can show them again.
        var both = !Application.loadedLevelName.ToLowerInvariant().Contains("menu") && _alreadyLoaded;
        if (!both && _cache.Count > 0)
        {
            foreach (var z in _cache)
            {
                Destroy (z);
            }
            _cache.Clear ();
        }
    }

    private void BralatraFacebookOnFacebookAuthorized ()
    {
        OnEnable();
    }

    public void OnDragFinished()
    {
        // With fewer than 5 children under the grid, the drag is released and the panel springs
        // back to zero. With more, the scroll view keeps the content inside the panel.
        if (Grid.transform.childCount<5)
        {
            _scrollView.restrictWithinPanel = false;
            _springPanel.target = Vector3.zero;
            _springPanel.enabled = true;
        }
        else
        {
            _scrollView.restrictWithinPanel = true;
        }
    }

    private void Error ()
    {
        NGUITools.SetActive(ItemGameObject, false);
        // Hides the template row and fades out the spinner before showing exactly one error
        // widget.
        TweenAlpha.Begin(WaitWidget.gameObject, 0.3f, 0);

        // A missing connection takes precedence. Connected but unauthorized also resets
        // FacebookStatus, and the remaining case (no friend list) shows the same widget without
        // changing the status.
        if (!BralatraFacebook.IsConnectionEstablished)
        {
            TweenAlpha.Begin(ErrorNoWiFi.gameObject, 0.5f, 1);
        }
        else if (!BralatraFacebook.IsAuthorized)
        {
            TweenAlpha.Begin(ErrorNotAuthorized.gameObject, 0.5f, 1);
            BralatraFacebook.FacebookStatus = BralatraFacebook.NotAuthorized;
        }
        else
        {
            TweenAlpha.Begin(ErrorNotAuthorized.gameObject, 0.5f, 1);
        }
    }

    /// <summary>
    /// Friends with no server score are flagged NoHS and dropped. The "Me" entry keeps the higher
    /// of its local and server score, and is dropped only when it has neither. ToDictionary throws if the reply repeats a socialId.
    /// </summary>
    private void ScoresComplete (IEnumerable<ScoreItem> scoreItems)
    {

        // The reply can come after the panel was hidden, in which case no rows are built.
        if (!gameObject.activeInHierarchy)
            return;
        
        print(scoreItems.Aggregate("*-*-* ",(s,item)=>string.Format("{0}{1}, {2}@{3};;;   ",s,item.socialId,item.score,item.level)));

        var socialIds = scoreItems.ToDictionary(s=>s.socialId, s=>s.score);

        print("Scores received: "+socialIds.Count);
        for (int i=0; i<_friends.Count; i++)
        {
            var friend = _friends[i];
            // Example: A has server score 120, B is absent, and Me has local 80 and server 100. A
            // gets 120, B is flagged and later dropped, and Me becomes 100.
            if (!socialIds.ContainsKey(friend.Id) && friend.Name != "Me")
            {
                print("Remove friend: "+friend.Name);
                friend.NoHS = true;
            }
            else if (friend.Name != "Me")
                friend.CurrentScore = socialIds[friend.Id];
            else if (friend.Name == "Me" && socialIds.ContainsKey(friend.Id))
            {
                friend.CurrentScore = Mathf.Max(socialIds[friend.Id], friend.CurrentScore);
                friend.NoHS = false;
            }

            _friends[i] = friend;
        }
        
        _friends = _friends.Where(f=>!f.NoHS).ToList();

        
        // After a finished level, "Me" is added back with the run's total score if the filter
        // removed it.
        if (BralatraGameManager.IsFinished)
        {
            if (!_friends.Exists(friend => friend.Name == "Me"))
                _friends.Add(new Friend
                {
                    Name = "Me",
                    CurrentScore = FinishController.TotalScore
                });
        }
      
        // Highest score first, which is also the order the rows are cloned in.
        _friends = _friends.OrderByDescending(f => f.CurrentScore).ToList();

        StartCoroutine(DoList());
    }

    IEnumerator DoList ()
    {

        widgets = new List<UIWidget>();
        // widgets is replaced even when the coroutine stops early.
        if (!gameObject.activeInHierarchy)
            yield break;
        
        yield return new WaitForEndOfFrame();
        // A list already built in a game scene is kept, so this build stops before cloning
        // anything.
        if (!Application.loadedLevelName.ToLowerInvariant().Contains("menu") && _alreadyLoaded)
        {
            yield break;
        }
        
        ItemGameObject.GetComponent<UIWidget>().alpha = 0;
        // The template is activated and filled per entry, so each Instantiate copies the labels
        // and gift values current at that moment.
        NGUITools.SetActive(ItemGameObject, true);

        int ___ = 0;
        foreach (var friend in _friends)
        {
            NameLabel.text = friend.Name;
            ScoreLabel.text = friend.CurrentScore.ToString();
            // "-1" as id and name marks the player's own row for the gift component.
            Gift.FriendId = friend.Name != "Me" ? friend.Id : "-1";
            Gift.FriendName = friend.Name != "Me" ? friend.Name : "-1";

            var item = ((GameObject)Instantiate(ItemGameObject)).transform;
            // Zero-padded names such as 0001 and 0012 sort in the same order the rows were
            // created.
            item.name = (++___).ToString("0000");

            item.parent = ItemGameObject.transform.parent;
            item.localScale = Vector3.one;
            item.localPosition = Vector3.zero;
            _cache.Add(item.gameObject);

            widgets.Add(item.GetComponent<UIWidget>());
            widgets[widgets.Count-1].alpha = 0;

            var avatar = item.FindChild("frame").FindChild("Avatar").GetComponent<AvatarLoader>();
            
            // The player's own row uses the cached picture only when one exists; otherwise it
            // loads by id like the other rows.
            if (BralatraFacebook.Avatar != null && friend.Name == "Me")
            {
                avatar.LoadMyAvatar();
            }
            else
            {
                avatar.LoadAvatar(friend.Id);
            }
            
        }

        NGUITools.SetActive(ItemGameObject, false);

       

        yield return new WaitForEndOfFrame();
        // Layout is requested a frame after cloning, once the new children are in place.
        Grid.repositionNow = true;
        
        _alreadyLoaded = true;

        // Rows stay transparent for about half a second of RealTime, then all appear together and
        // the spinner is hidden.
        float _t_ = 0.5f;
        do
        {
            yield return new WaitForEndOfFrame();
            _t_ -= RealTime.deltaTime;
        } while (_t_>0);

        for (int i = 0; i < widgets.Count; i++)
        {
            widgets[i].alpha = 1;
        }
        WaitWidget.alpha = 0;
    }


    void Play()
    {
        nGuiMessageButton.CanShow = true;
        LastPanel.Hide();
        // The first five levels of chapter 1 do not use an attempt.
        if (ChapterN == 1 && LevelN <= 5)
        {
            return;
        }
        nGuiAttempt.AttemptUsed(false);
    }

    void Close()
    {
        nGuiMessageButton.CanShow = true;
        LastPanel.Show();
        _thisPanel.Hide();
    }
}
