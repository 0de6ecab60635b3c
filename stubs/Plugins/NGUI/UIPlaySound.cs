// Stand-in for NGUI's UIPlaySound: plays its clip on a tap (OnClick) unless muted by volume.
using UnityEngine;

public class UIPlaySound : MonoBehaviour
{
    public AudioClip audioClip;
    public float volume = 1f;

    private void OnClick()
    {
        if (enabled && audioClip != null && volume * NGUITools.soundVolume > 0.01f)
        {
            AudioSource.PlayClipAtPoint(audioClip, transform.position);
        }
    }
}
