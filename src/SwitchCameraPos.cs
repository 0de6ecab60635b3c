/*
 * Moves the main camera between the Target transforms for chapter selection. All instances share
 * the index _cur: Next and Prev buttons step it, and a GoTo button jumps to the first target. Each
 * refresh hides the arrows at the ends and enlarges the current bullet.
 */
using UnityEngine;

public class SwitchCameraPos : MonoBehaviour
{
    public Transform[] Target;
    public UISprite[] Sprites;
    public bool ResetCount;
    public Mode SwitchMode;
    public SwitchCameraPos Pair;
    public UISprite Sprite;
    

    public enum Mode
    {
        GoTo,
        Next,
        Prev,
    }

    /// <summary>
    /// Static, so every instance shares one current index.
    /// </summary>
    static int _cur = 0;

    private void OnEnable()
    {
        Messenger.AddListener("ChapterSelector", Vis);
        Messenger.Invoke("CheckChapter");
        Vis();
    }

    private void OnDisable()
    {
        Messenger.RemoveListener("ChapterSelector", Vis);
    }

    void Vis()
    {
        if (SwitchMode == Mode.GoTo)
        {
            return;
        }
        if (SwitchMode == Mode.Prev)
        {
            // The Prev arrow hides at index 0 and the Next arrow at the last target; GoTo buttons
            // keep their sprite.
            Sprite.alpha = _cur == 0 ? 0f : 1f;
        }
        else
        {
            Sprite.alpha = _cur + 1 == Target.Length ? 0f : 1f;
        }

        // bullets
        for (int i = 0; i < Sprites.Length; i++)
        {
            Sprites[i].spriteName = i == _cur ? "Chsel_BigBullet" : "Chsel_SmallBullet";
            // The current bullet is 71×71 and the others are 24×26.
            Sprites[i].width = i == _cur ? 71 : 24;
            Sprites[i].height = i == _cur ? 71 : 26;
        }
    }

    public void OnClick()
    {
        // Clicks are ignored while Door.IsOpening is set.
        if (Door.IsOpening)
        {
            return;
        }

        if (Target != null && Target.Length > 0)
        {
            if (SwitchMode == Mode.Next && _cur < Target.Length - 1)
            {
                _cur++;
            }

            if (SwitchMode == Mode.Prev && _cur >= 1)
            {
                _cur--;
            }


            // switching "Back" to first target
            var target = _cur;
            if (SwitchMode == Mode.GoTo)
            {
                target = 0;
                // With ResetCount, the shared index returns to 0 and "ChapterSelector" makes every
                // enabled instance refresh its sprites.
                if (ResetCount)
                {
                    _cur = 0;
                    Messenger.Invoke("ChapterSelector");
                }
            }
            Camera.main.transform.position = Target[target].position;
            Camera.main.transform.rotation = Target[target].rotation;

            Messenger.Invoke("CheckChapter");
        }
        Vis();
        if (Pair != null)
        {
            Pair.Vis();
        }
    }

    /// <summary>
    /// Sets the shared index without moving the camera, then refreshes this button and its Pair.
    /// </summary>
    public void Goto(int targetChapter)
    {
        _cur = targetChapter;
        Vis();
        if (Pair != null)
        {
            Pair.Vis();
        }
    }
}
