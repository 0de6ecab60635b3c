// Stand-in for NGUI's UISpriteData: one sprite's rectangle and borders inside an atlas, in pixels.
public class UISpriteData
{
    public string name;
    public int x;
    public int y;
    public int width;
    public int height;
    public int borderLeft;
    public int borderRight;
    public int borderTop;
    public int borderBottom;
}
