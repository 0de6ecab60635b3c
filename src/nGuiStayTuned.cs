/*
 * Shows a message with Days filled in and fades in a tap hint after 2 seconds. Each enable also
 * gives the player a random lot: it draws until a lot with a booster comes up, shows a scaled-up
 * copy of it, and adds one to the saved count for that booster type.
 */
using I2.Loc;
using UnityEngine;

public class nGuiStayTuned : MonoBehaviour {
    

    public BralatraLotery Lotery;
    public UILabel Description; 
    public UILabel TapLabel;

    public int Days { get; set; }

    private GameObject _lot;

    void OnEnable ()
    {
        Description.text = string.Format(ScriptLocalization.code_staytuned, Days);
        TapLabel.alpha = 0;
        var ta = TweenAlpha.Begin(TapLabel.gameObject, 0.5f, 1);
        ta.delay = 2;
        ta.method = UITweener.Method.EaseOut;

        Lot lot;
        // Draws repeat until the first lot returned has a booster other than None.
        do
        {
            lot = Lotery.GetRandom()[0];
        } while (lot.BoosterType == Bonus.BonusType.None);
        // The lot shown the last time goes, so one lot stands under the panel.
        if (_lot != null) Destroy(_lot);
        var go = _lot = (GameObject) Instantiate(lot.gameObject);

        go.transform.parent = transform;

        go.transform.localPosition = new Vector3(0, -75, -70);
        go.transform.localRotation = Quaternion.Euler(90, 90, 0);
        go.transform.localScale = new Vector3(50, 50, 50);
        var ts = TweenScale.Begin(go, 0.5f, new Vector3(500, 500, 500));
        ts.method = UITweener.Method.EaseOut;

        var safeNs = new SafeNS("BRALATRA_Obj2");
        SafeNS.Load();
        bool found;
        // Counts are stored under the booster type's name. A missing entry starts at 0, so the
        // first gift stores 1.
        var count = safeNs.Get(lot.BoosterType.ToString(), out found);

        if (!found)
            count = 0;

        count++;

        safeNs.Set(lot.BoosterType.ToString(),count);

        SafeNS.Save();
    }

    void Close ()
    {
        gameObject.Hide();
    }
}
