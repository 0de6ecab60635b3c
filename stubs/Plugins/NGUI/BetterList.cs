// Stand-in for NGUI's BetterList<T>: a plain growable list.
using System.Collections;
using System.Collections.Generic;

public class BetterList<T> : IEnumerable<T>
{
    private readonly List<T> mItems = new List<T>();

    /// <summary>
    /// Read-only in this stub, unlike NGUI's BetterList, whose indexer can also set items.
    /// </summary>
    public T this[int i]
    {
        get { return mItems[i]; }
    }

    internal int size
    {
        get { return mItems.Count; }
    }

    public void Add(T item)
    {
        mItems.Add(item);
    }

    internal bool Remove(T item)
    {
        return mItems.Remove(item);
    }

    internal void RemoveAll(System.Predicate<T> match)
    {
        mItems.RemoveAll(match);
    }

    public IEnumerator<T> GetEnumerator()
    {
        return mItems.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return mItems.GetEnumerator();
    }
}
