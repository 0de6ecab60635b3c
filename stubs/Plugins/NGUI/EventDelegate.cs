// Stand-in for NGUI's EventDelegate: a callback kept in a list and run when the owner's event fires.
using System.Collections.Generic;

public class EventDelegate
{
    public delegate void Callback();

    private readonly Callback mCallback;
    internal bool oneShot;

    private EventDelegate(Callback callback, bool oneShot)
    {
        mCallback = callback;
        this.oneShot = oneShot;
    }

    internal void Execute()
    {
        if (mCallback != null)
        {
            mCallback();
        }
    }

    // Runs every delegate of the list; one-shot delegates are removed before they run.
    internal static void Execute(List<EventDelegate> list)
    {
        if (list == null)
        {
            return;
        }
        foreach (EventDelegate d in list.ToArray())
        {
            if (d.oneShot)
            {
                list.Remove(d);
            }
            d.Execute();
        }
    }

    public static void Add(List<EventDelegate> list, Callback callback)
    {
        Add(list, callback, false);
    }

    public static void Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        foreach (EventDelegate d in list)
        {
            if (d.mCallback == callback)
            {
                return;
            }
        }
        list.Add(new EventDelegate(callback, oneShot));
    }

    public static void Set(List<EventDelegate> list, Callback callback)
    {
        list.Clear();
        Add(list, callback, false);
    }
}
