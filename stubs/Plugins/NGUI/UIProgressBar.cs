// Stand-in for NGUI's UIProgressBar: a 0..1 value shown as the fill of its foreground sprite.
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
    public UIWidget foregroundWidget;
    [SerializeField] protected float mValue = 1f;

    public float value
    {
        get { return mValue; }
        set { mValue = Mathf.Clamp01(value); ForceUpdate(); }
    }

    public void ForceUpdate()
    {
        UIBasicSprite sprite = foregroundWidget as UIBasicSprite;
        if (sprite != null)
        {
            sprite.fillAmount = mValue;
        }
    }
}
