// Stand-in for NGUI's RealTime: frame time that ignores Time.timeScale.
using UnityEngine;

public class RealTime : MonoBehaviour
{
    private static int mFrame = -1;
    private static float mLast;
    private static float mDelta;

    // Unscaled duration of the current frame, from the simulated realtimeSinceStartup; when frames were
    // skipped since the last read, the elapsed real time is spread over them.
    public static float deltaTime
    {
        get
        {
            int frame = Time.frameCount;
            if (frame != mFrame)
            {
                float now = Time.realtimeSinceStartup;
                if (mFrame >= 0 && frame > mFrame && now >= mLast)
                {
                    mDelta = (now - mLast) / (frame - mFrame);
                }
                else
                {
                    mDelta = Time.timeScale > 0f ? Time.deltaTime / Time.timeScale : 0f;
                }
                mFrame = frame;
                mLast = now;
            }
            return mDelta;
        }
    }
}
