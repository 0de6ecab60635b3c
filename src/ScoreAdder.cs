/*
 * A pickup that stays hidden until Show is called and spins while active. On its first contact
 * with a collider whose name contains "Player", it adds one to the game score, plays its effects,
 * bumps an achievement and removes its parent object.
 */
using UnityEngine;

[RequireComponent(typeof(Collider), typeof(Renderer))]
public class ScoreAdder : MonoBehaviour
{
    public ParticleSystem IdleParticle;
    public ParticleSystem Pickup;
    public ParticleEmitter EmitterGlow;
    public MeshRenderer Mesh;

    public AudioClip Sound;

    bool _triggered;
    Transform _transform;
    Renderer _renderer;
    Collider _collider;

    void Awake()
    {
        _collider = collider;
        _collider.isTrigger = true;
        _transform = transform;
        _transform.Rotate(0, Random.Range(0f, 359f), 0);
        _renderer = renderer;
        if (!Mesh)
            Mesh = (MeshRenderer) _renderer;
        if (!Application.isPlaying)
            return;
        // In play mode the pickup starts hidden and cannot be touched; in this file only Show
        // turns the collider and renderer back on.
        _collider.enabled = false;
        _renderer.enabled = false;
    }

    public bool Enabled()
    {
        return _collider.enabled;
    }

    public void Show()
    {
        _collider.enabled = true;
        _renderer.enabled = true;
        IdleParticle.playOnAwake = true;
        IdleParticle.Play(true);
    }

    void OnTriggerEnter(Collider other)
    {
        // Repeated trigger entries are ignored, so one pickup scores only once.
        if (_triggered)
            return;
        if (!other.name.Contains("Player"))
            return;
        _triggered = true;
        BralatraGameManager.Instance.Score++;
        Mesh.enabled = false;
        if (EmitterGlow != null)
            Destroy(EmitterGlow.gameObject);
        if (IdleParticle != null)
            Destroy(IdleParticle.gameObject);

        if (Pickup != null)
            Pickup.Play();
        if (Sound != null)
            AudioSource.PlayClipAtPoint(Sound, _transform.position);

        // Expects the pickup two levels below a BralatraCell; clearing Special detaches the pickup from
        // its cell.
        transform.parent.parent.GetComponent<BralatraCell>().Special = null;

        PlayGameServices.incrementAchievement("YOUR_ACHIEVEMENT_ID", 1);

        // Destroying the parent also destroys this object; the 1.2 second delay lets the Pickup
        // particles play first.
        Destroy(gameObject.transform.parent.gameObject, 1.2f);
    }

    void Update()
    {
        // The collider doubles as the active flag, so a hidden pickup does not spin; active ones
        // turn 180 degrees per second.
        if (!_collider.enabled)
            return;
        _transform.Rotate(0, Time.deltaTime * 180, 0);
    }
}
