/*
 * Runs a cloud save, load or clear through Play Game Services when the button is used, on Android
 * only. Save and load run on a click; clear requires holding the button at least 3 seconds. When
 * the player is not signed in, the button sets _cando to false and starts authentication, and the
 * success handler then runs the pending action. _cando also blocks new presses while a sign-in or
 * load is in progress, and the failure handlers restore it. After a finished action, OnClick is
 * sent to MessageReceiver.
 */
using Vellatix;
using UnityEngine;

public class NguiCloudActions : MonoBehaviour
{
    public ModeEnum Mode;
    public GameObject MessageReceiver;
    /// <summary>
    /// Holds the press start time, then is overwritten with the held duration on release.
    /// </summary>
    private float _tt;
    private bool _cando = true;

    public enum ModeEnum
    {
        Clear, Save, Load
    }

    private void OnEnable()
    {
        _cando = true;
        // The events are static: subscribing on enable and unsubscribing on disable keeps disabled
        // buttons from reacting and stops handlers from stacking up across enables.
        GPGManager.authenticationFailedEvent += GPGManager_authenticationFailedEvent;
        GPGManager.authenticationSucceededEvent += GpgManagerOnAuthenticationSucceededEvent;
        GPGManager.loadCloudDataForKeyFailedEvent += GpgManagerOnLoadCloudDataForKeyFailedEvent;
        GPGManager.loadCloudDataForKeySucceededEvent += GpgManagerOnLoadCloudDataForKeySucceededEvent;
    }

    private void OnDisable()
    {
        GPGManager.authenticationFailedEvent -= GPGManager_authenticationFailedEvent;
        GPGManager.authenticationSucceededEvent -= GpgManagerOnAuthenticationSucceededEvent;
        GPGManager.loadCloudDataForKeyFailedEvent -= GpgManagerOnLoadCloudDataForKeyFailedEvent;
        GPGManager.loadCloudDataForKeySucceededEvent -= GpgManagerOnLoadCloudDataForKeySucceededEvent;
    }

    private void OnClick()
    {
        if (!_cando) return;
        if(Mode == ModeEnum.Clear) return;
        if (Application.platform != RuntimePlatform.Android)return;

        if (!PlayGameServices.isSignedIn())
        {
            _cando = false;
            PlayGameServices.authenticate();
        }
        else
        {
            Do();
        }
    }

    private void OnPress(bool isDown)
    {
        if (!_cando) return;
        if (Mode != ModeEnum.Clear) return;
        if (Application.platform != RuntimePlatform.Android) return;

        if (isDown)
        {
            _tt = Time.realtimeSinceStartup;  
        }
        else
        {
            _tt = Time.realtimeSinceStartup - _tt;
            // Example: pressed at 10.0 s and released at 13.2 s gives 3.2, so the clear runs; a
            // release at 12.5 s does nothing.
            if (_tt >= 3)
            {
                if (!PlayGameServices.isSignedIn())
                {
                    _cando = false;
                    PlayGameServices.authenticate();
                }
                else
                {
                    Do();
                }
            }
        }
    }

    void Do()
    {
        print("Do "+Mode);
        switch (Mode)
        {
            case ModeEnum.Clear:
                SafeNS.CloudClear();
                FlurryAndroid.logEvent("Cloud Clear");
                MessageReceiver.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
                break;
            case ModeEnum.Save:
                SafeNS.CloudSave();
                FlurryAndroid.logEvent("Cloud Save");
                MessageReceiver.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
                break;
            case ModeEnum.Load:
                // Loading is asynchronous: _cando stays false until the load success or failure
                // event arrives.
                _cando = false;
                PlayGameServices.loadCloudDataForKey(0, false);
                FlurryAndroid.logEvent("Cloud Load");
                break; 
        }
    }

    private void GPGManager_authenticationFailedEvent(string obj)
    {
        print(obj);
        // Failure re-enables presses without running the pending action.
        _cando = true;
    }

    private void GpgManagerOnAuthenticationSucceededEvent(string s)
    {
        print("Authentication Succeeded");
        // After sign-in, the action that required it runs, only on the button whose tap started it.
        if (_cando) return;
        _cando = true;
        Do();
    }

    private void GpgManagerOnLoadCloudDataForKeyFailedEvent(string s)
    {
        print(s);
        _cando = true;
    }

    private void GpgManagerOnLoadCloudDataForKeySucceededEvent(int i, string s)
    {
        print("DataLoad Succeeded");
        // Ignores load results this button did not request, since every enabled instance receives
        // the same event.
        if (_cando) return;
        SafeNS.CloudLoad();
        _cando = true;
        MessageReceiver.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
    }
}
