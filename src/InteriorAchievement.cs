/*
 * Waits a random 1 to 3 seconds, then checks once a second how far the object has moved from its
 * start position. Once it is 0.25 units or more away, the achievement is incremented through
 * PlayGameServices and the move is logged. If BralatraGameManager.IsRunner is true at a check,
 * polling stops with no reward.
 */
using UnityEngine;
using System.Collections;
using Vellatix;

[RequireComponent(typeof(Collider), typeof(Rigidbody))]
public class InteriorAchievement : SpecialButtonCanPush
{
    public bool IsBig;
    public Vector3 RotationAxis = Vector3.up;
    public float RotationOffset;

    Vector3 _initPos;
    Transform _transform;

    void Start()
    {
        _transform = transform;
        _initPos = _transform.position;

        StartCoroutine("DoWork");
    }

    IEnumerator DoWork()
    {
        yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 3f));

        float distance = 0f;
        do
        {
            distance = (_initPos - _transform.position).magnitude;
            yield return new WaitForSeconds(1);
            // This check comes after the one-second wait, so a move measured in the same pass
            // still gets no reward.
            if (BralatraGameManager.IsRunner)
                yield break; // If player suddenly push this door
        } while (distance < .25f);

        if (distance < .25f)
            yield break;

        PlayGameServices.incrementAchievement(
                    "YOUR_ACHIEVEMENT_ID", 1);

        Debug.Log(string.Format("Interior \"{0}\" just moved", name));
    }
}
