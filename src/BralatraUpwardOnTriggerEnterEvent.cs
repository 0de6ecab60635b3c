/*
 * Forwards this object's trigger enter, exit and stay events to its parent, or to its grandparent
 * when SecondParent is set. Each call uses SendMessage with the same method name and collider, and
 * each kind is gated by its own flag, with stay off by default.
 */
using UnityEngine;
using Object = UnityEngine.Object;

public class BralatraUpwardOnTriggerEnterEvent : MonoBehaviour
{
    public bool SecondParent;
    public bool SendEnter = true;
    public bool SendExit = true;
    public bool SendStay = false;

    void OnTriggerEnter(Collider other)
    {
        if (!SendEnter)
        {
            return;
        }
        if (!SecondParent)
        {
            // transform.parent must exist here, and the grandparent too in the SecondParent
            // branches.
            transform.parent.SendMessage("OnTriggerEnter", other);
        }
        else
        {
            transform.parent.parent.SendMessage("OnTriggerEnter", other);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (!SendExit)
        {
            return;
        }
        if (!SecondParent)
        {
            transform.parent.SendMessage("OnTriggerExit", other);
        }
        else
        {
            transform.parent.parent.SendMessage("OnTriggerExit", other);
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (!SendStay)
        {
            return;
        }
        if (!SecondParent)
        {
            transform.parent.SendMessage("OnTriggerStay", other);
        }
        else
        {
            transform.parent.parent.SendMessage("OnTriggerStay", other);
        }
    }
}
