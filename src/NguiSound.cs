/*
 * A toggle button for either sound effects or music, with its state kept under "sound" or "music"
 * in the Safe2 store with base key "BRALATRA_Obj2"; a missing key counts as on. Sound sets the
 * AudioListener and NGUI volumes directly. Music goes through the static VolumeMusic, whose setter
 * broadcasts a "Music" message for listeners to apply. Each click flips the state, updates the
 * sprite and saves the store.
 */
using UnityEngine;

public class NguiSound : MonoBehaviour
{
    public UISprite Sprite;
    public string OnSprite, OffSprite;
    public Target Mode;
    #region Static

    private static bool _volume;

    public static bool VolumeMusic
    {
        get { return _volume; }
        set
        {
            print("MM.ChangeTo " + value);
            _volume = value;
            Messenger.Invoke("Music");
        }
    }

    #endregion

    private bool _state = true;
    public enum Target
    {
        Sound, Music
    }

    private void OnEnable()
    {
        // BaseKey is static, so it is set again before each Load to read under the intended base
        // key.
        Safe2.BaseKey = "BRALATRA_Obj2";
        Safe2.Load();
        switch (Mode)
        {
            case Target.Sound:
                bool exists;
                var b = Safe2.Get<bool>("sound", out exists);
                // A missing key turns the setting on; only a stored false turns it off.
                _state = !exists || b;
                AudioListener.volume = _state ? 1.0f : 0.0f;
                NGUITools.soundVolume = _state ? 1.0f : 0.0f;
                Sprite.spriteName = _state ? OnSprite : OffSprite;
                break;
            case Target.Music:
                b = Safe2.Get<bool>("music", out exists);
                _state = !exists || b;
                VolumeMusic = _state;
                Sprite.spriteName = _state ? OnSprite : OffSprite;
                break;
        }
    }

    private void OnClick()
    {
        Safe2.BaseKey = "BRALATRA_Obj2";
        Safe2.Load();
        switch (Mode)
        {
            case Target.Sound:
                _state = !_state;
                AudioListener.volume = _state ? 1.0f : 0.0f;
                NGUITools.soundVolume = _state ? 1.0f : 0.0f;
                Sprite.spriteName = _state ? OnSprite : OffSprite;
                Safe2.Set("sound", _state);
                break;
            case Target.Music:
                _state = !_state;
                VolumeMusic = _state;
                Sprite.spriteName = _state ? OnSprite : OffSprite;
                Safe2.Set("music", _state);
                break;
        }
        Safe2.Save();
    }

}
