/*
 * Shows the saved lamp count on Label and spends one lamp per click. With no lamps left, a click
 * opens the pause menu and the donate panel, which then returns to the pause panel.
 */
using System.Collections;
using UnityEngine;

public class BralatraIdea : MonoBehaviour
{

    public UILabel Label;
    public GameObject PauseButton;
    public UIPanel DonatePanel;
    public UIPanel PausePanel;
    public BralatraDonate Donate;

    private void OnEnable()
    {
        var ns = new SafeNS("BRALATRA_Obj2");
        SafeNS.Load();

        bool isset;
        int total = 0;
        // The count is read as a double and truncated to an int; a missing entry counts as 0.
        total = (int) ns.Get<double>("lamps", out isset);
        if (!isset)
        {
            total = 0;
        }

        Label.text = total.ToString("0");

        StartCoroutine("dodo");
    }

    IEnumerator dodo()
    {
        // Label is shown one frame after enabling rather than at once.
        yield return new WaitForEndOfFrame();
        Label.Show();
    }

    void OnClick()
    {
        var ns = new SafeNS("BRALATRA_Obj2");
        SafeNS.Load();

        bool isset;
        int total = 0;
        total = (int) ns.Get<double>("lamps", out isset);
        if (!isset)
        {
            total = 0;
        }

        if (total == 0)
        {
            PauseButton.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
            Donate.LastPanel = PausePanel;
            DonatePanel.Show();
            return;
        }

        total--;
        ns.Set("lamps", total);
        SafeNS.Save();

        Label.text = total.ToString("0");
    }
}
