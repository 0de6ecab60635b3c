/*
 * Opens a chapter door when a finger lifts over it. The tap is ignored while a donate panel is
 * shown or the door sound is playing. The chapter's unlock flag is read from saved storage. An
 * unlocked door plays its sound and swings open, then switches menu and camera; a locked one shows
 * the unlock panel instead.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class Door : MonoBehaviour {
    public FingerUpDetector Detector;
	public UIPanel[] DonatePanel;
    public UnityEngine.BoxCollider BackCollider;
    public UnityEngine.AudioSource Sound;
    public Transform DoorTransform;
    public BralatraUnlockChapter UnlockChapter;
    public UIPanel ChapterSelectorPanel;

    public float MaxAngle = 15f;
    public float Speed = 10f;

    public int Chapter = 1;

    private Transform _transform;
    
    /// <summary>
    /// Shared by all doors, this is true from the start of an opening until the swing ends.
    /// </summary>
    public static bool IsOpening
    {
        get;
        private set;
    }

    void Awake ()
    {
        IsOpening = false;
        _transform = transform;
        Detector.OnFingerUp += OnFingerUp;
    }

    void OnFingerUp (FingerUpEvent eventData)
    {
        if (!eventData.Finger.IsDown && eventData.Finger.WasDown)
        {
            if (DonatePanel.Any(panel => panel.gameObject.activeSelf))
                return;

            var hitInfo = new RaycastHit();
            var isCast = ScreenRaycaster.Raycast2(Camera.main, eventData.Position, ref hitInfo, true);

            if (isCast && hitInfo.transform.GetInstanceID() == _transform.GetInstanceID())
            {
                // The playing sound also stops a second opening from starting while one is
                // running.
                if (Sound.isPlaying)
                    return;

				bool isUnlock;

				if (Chapter == 1)
				{
					isUnlock = true;
				}
				else
				{
					var safeUnlockKey = new SafeNS("BRALATRA_Obj2");
                	SafeNS.Load();

					bool hasKey;
                	// For Chapter 3 this reads the key "_unlckch3". A missing key counts as
                	// locked.
                	isUnlock = safeUnlockKey.Get<bool>(string.Format("_unlckch{0}", Chapter), out hasKey);

					if (!hasKey)
						isUnlock = false;
				}

				if (isUnlock)
				{
					Sound.Play();
					IsOpening = true;
					StartCoroutine("Do");
				}
				else
				{
					UnlockChapter.Chapter = Chapter;
					UnlockChapter.Show();
					ChapterSelectorPanel.Hide();
				}
            }
        }
    }

    IEnumerator Do ()
    {
        BackCollider.enabled = false;

        // localEulerAngles.z lies in 0..360, so with Speed 10 and MaxAngle 15 the loop runs for
        // about 1.5 seconds.
        while (DoorTransform.localEulerAngles.z < MaxAngle)
        {
            DoorTransform.Rotate(0.0f, 0.0f, Speed * Time.deltaTime);
            yield return new WaitForEndOfFrame();
        }

        IsOpening = false;

        var menu = GetComponent<NGUISwitchMenu>();
        if (menu != null)
            menu.OnClick();

        var cameraPos = GetComponent<SwitchCameraPos>();
        if (cameraPos != null)
            cameraPos.OnClick();

        yield return new WaitForEndOfFrame();

        // The door is set back to closed after the switch, so the next tap starts from zero angle.
        DoorTransform.localRotation = Quaternion.identity;

        BackCollider.enabled = true;
    }
}
