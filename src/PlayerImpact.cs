/*
 * Plays alternating footstep sounds from two audio sources it adds to its own object, the left one
 * lower in pitch and quieter. After a half-second start delay, Update adds up the distance moved,
 * capped at 7 units per second, and plays a step whenever the total passes a threshold.
 */
using UnityEngine;

public class PlayerImpact : MonoBehaviour
{
    public Animator PlayerPrefab;
    public Transform LeftHand, RightHand;
    public AudioSource ImpactSound;
    public AudioClip StepClip;

    private AudioSource _leftStep, _rightStep;

    private Transform _transform;
    private Vector3 _lastPos;
    private float _dist;
    private float _dr;
    private float _distTarget = 0.3f;
    private float _delay = 0.5f;

    // Use this for initialization

    private void Awake()
    {
        _transform = transform;
        _lastPos = _transform.position;
        _leftStep = gameObject.AddComponent<AudioSource>();
        _rightStep = gameObject.AddComponent<AudioSource>();
        _leftStep.clip = _rightStep.clip = StepClip;
        _leftStep.playOnAwake = _rightStep.playOnAwake = false;
        _leftStep.pitch = 0.95f;
        _leftStep.volume = 0.6f;
        _rightStep.pitch = 1.05f; 
        _rightStep.volume = 0.7f; 
    }
   

    // Update is called once per frame
    private void Update()
    {
		if (_delay > 0)
		{
			_delay -= Time.deltaTime;
			return;
		}
        // The cap turns a 1-unit jump at 60 fps into about 0.117, so sudden moves don't fire
        // bursts of steps.
        _dr = (_lastPos - _transform.position).magnitude;
        if ((_dr / Time.deltaTime) >= 7f) 
            _dr = 7f * Time.deltaTime;
        _dist += _dr;
        _lastPos = _transform.position;

        if (_dist < _distTarget)
            return;
        // The threshold doubles after each step. Once the total reaches 0.2 both reset, and the
        // right source plays; totals from 0.1 to 0.2 play the left one. The result is a step about
        // every 0.1 units, alternating sides.
        _distTarget *= 2;
        if (_dist >= 0.2f)
        {
            _dist = 0;
            _distTarget = 0.1f;
        }

        if (_dist < 0.2f && _dist >= 0.1f)
            _leftStep.Play();
        else
            _rightStep.Play();
    }
}
