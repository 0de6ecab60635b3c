/*
 * Orders strings in natural order, so digit runs compare as numbers rather than character by
 * character. Each string is stripped of spaces and split into text and digit parts once, and the
 * split is cached by the original string for later comparisons.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class NaturalComparer : Comparer<string>, IDisposable
{
    private Dictionary<string, string[]> table;

    public NaturalComparer()
    {
        this.table = new Dictionary<string, string[]>();
    }

    /// <summary>
    /// After this, table is null, so Compare can no longer be used.
    /// </summary>
    public void Dispose()
    {
        this.table.Clear();
        this.table = null;
    }

    public override int Compare(string x, string y)
    {
        if (x == y)
        {
            return 0;
        }
        string[] x1;
        if (!this.table.TryGetValue(x, out x1))
        {
            // The capturing group keeps the digit runs in the result, e.g. "item10b" becomes
            // ["item","10","b"] and "item9" becomes ["item","9",""].
            x1 = Regex.Split(x.Replace(" ", string.Empty), "([0-9]+)");
            this.table.Add(x, x1);
        }
        string[] y1;
        if (!this.table.TryGetValue(y, out y1))
        {
            y1 = Regex.Split(y.Replace(" ", string.Empty), "([0-9]+)");
            this.table.Add(y, y1);
        }
        for (int i = 0; i < x1.Length && i < y1.Length; i++)
        {
            if (x1[i] != y1[i])
            {
                // With the example above, "10" and "9" are the first differing parts and parse as
                // 10 and 9, so "item9" sorts before "item10b".
                return PartCompare(x1[i], y1[i]);
            }
        }
        // Reached only when every shared part is equal; the string with more parts sorts first,
        // e.g. "a1" ["a","1",""] comes before "a" ["a"].
        if (y1.Length > x1.Length)
        {
            return 1;
        }
        if (x1.Length > y1.Length)
        {
            return -1;
        }
        return 0;
    }

    private static int PartCompare(string left, string right)
    {
        int x;
        // A digit run too long for an int, or a text part, falls back to an ordinary string
        // comparison.
        if (!int.TryParse(left, out x))
        {
            return left.CompareTo(right);
        }
        int y;
        if (!int.TryParse(right, out y))
        {
            return left.CompareTo(right);
        }
        return x.CompareTo(y);
    }
}
