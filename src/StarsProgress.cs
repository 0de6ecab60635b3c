/*
 * Shows collected stars against the maximum on this label. Static helpers sum the per-level stars
 * records in SafeNS, counting a missing record as 0.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class StarsProgress : MonoBehaviour {
    private UILabel _label;

    public bool IsChapterSelector;
    public int Chapter;

    private void Awake() {
        _label = this.GetComponent<UILabel>();
    }

    private void OnEnable() {
        var starts = IsChapterSelector ? GetStarsAll() : GetStarsForChapter(Chapter);
        // The maximum is 240 for all chapters (4 chapters × 20 levels × 3 stars) and 60 for a
        // single chapter.
        _label.text = string.Format("{0}/{1}", starts, IsChapterSelector ? 240 : 20*3);
    }

    // STATIC

    public static int GetStarsAll() {
        bool isset;
        var ns = new SafeNS("BRALATRA_Obj2");
        SafeNS.Load();
        var totalStars = 0;

        // Covers chapters 1 to 4 and levels 1 to 20 only, so records outside that range are not
        // counted.
        for (int ch = 1; ch <= 4; ch++)
        {
            for (int lvl = 1; lvl <= 20; lvl++)
            {
                var stars = ns.Get<int>(string.Format("lvl_{0}-{1}_stars", ch, lvl), out isset);
                totalStars += isset ? stars : 0; 
            }
            
        }
        return totalStars;
    }

    public static int GetStarsForChapter(int ch) {
        bool isset;
        var ns = new SafeNS("BRALATRA_Obj2");
        SafeNS.Load();
        var totalStars = 0;

        for (int lvl = 1; lvl <= 20; lvl++)
        {
            var stars = ns.Get<int>(string.Format("lvl_{0}-{1}_stars", ch, lvl), out isset);
            totalStars += isset ? stars : 0;
        }
        return totalStars;
    }

    /// <summary>
    /// Returns 0 for a level with no record.
    /// </summary>
    public static int GetStarsForLevel(int ch, int lvl) {
        bool isset;
        var ns = new SafeNS("BRALATRA_Obj2");
        SafeNS.Load();
        var stars = ns.Get<int>(string.Format("lvl_{0}-{1}_stars", ch, lvl), out isset);
        return isset ? stars : 0;
    }
}
