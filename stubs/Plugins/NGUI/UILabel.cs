// Stand-in for NGUI's UILabel: a widget that keeps its text and font size.
using UnityEngine;

public class UILabel : UIWidget
{
    [SerializeField] protected string mText = "";
    [SerializeField] protected int mFontSize = 16;

    public string text
    {
        get { return mText; }
        set { mText = value; MarkAsChanged(); }
    }

    public int fontSize
    {
        get { return mFontSize; }
        set { mFontSize = value; MarkAsChanged(); }
    }
}
