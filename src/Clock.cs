/*
 * Starts the clock at a random time, then turns its hands every frame in a coroutine that pauses
 * while comics run. A timer counts to HourDuration seconds; when it passes, the Animator's Bird
 * flag is set and the sound plays 0.4 s later. The flag is cleared again once the bird state is
 * playing.
 */
using UnityEngine;
using System.Collections;

public class Clock : MonoBehaviour
{

    public Animator Animator;
    public Transform HourArrow;
    public Transform MinuteArrow;
    public float HourDuration = 15;

    float _tt;
    int BirdAnim = Animator.StringToHash("Base Layer.ClockBird");
    // Use this for initialization
    void Start()
    {     
        // The integer Random.Range excludes its maximum, so minute is 0 to 58 and hour is 0 to 10.
        int minute = Random.Range(0, 59);
        int hour = Random.Range(0, 11);
        Quaternion rot = Quaternion.Euler(0, -360 * minute / 60f, 0);
        MinuteArrow.localRotation *= rot;

        // The hour hand also moves by the minute fraction; for example, hour 3 and minute 30 give
        // -90 - 15 = -105 degrees.
        rot = Quaternion.Euler(0, -360 * hour / 12f + -30 * minute / 60f, 0);
        HourArrow.localRotation *= rot;

        // For example, minute 30 with HourDuration 15 gives 15 * 34.1 / 60 ≈ 8.5 s already
        // elapsed.
        _tt = HourDuration * (minute + 4.1f) / 60f;


        source = GetComponent<AudioSource>();
        StartCoroutine("Animate");
    }

    AudioSource source;
    IEnumerator Animate()
    {
        while (true)
        {
            while (nGuiComics.ComicsRunning)
                yield return new WaitForEndOfFrame();

            if(Animator.GetCurrentAnimatorStateInfo(0).nameHash == BirdAnim)
                Animator.SetBool("Bird", false);

            _tt += Time.deltaTime;
            if (_tt > HourDuration)
            {
                _tt = 0;
                Animator.SetBool("Bird", true);
                source.PlayDelayed(0.4f);
            }

            Quaternion rot = Quaternion.Euler(0, -2 * Time.deltaTime, 0);
            HourArrow.localRotation *= rot;

            // The minute hand makes one full turn every 15 s, while the hour hand moves 2 degrees
            // per second, which is 30 degrees per turn.
            rot = Quaternion.Euler(0, -360 * Time.deltaTime / 15f, 0);
            MinuteArrow.localRotation *= rot;

            yield return new WaitForEndOfFrame();
        }
    }
}
