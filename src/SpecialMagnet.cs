/*
 * An attractor base that pulls every non-interacting player toward itself each frame while the
 * player is inside Radius. When Inverse is set, it pushes the player away instead. The squared
 * radius is cached in Awake, so Update does not see Radius changes made after that.
 */
using UnityEngine;

public class SpecialMagnet : BralatraSpecial {
    public float Radius = 1;
    public float Force = 1;

    public bool Inverse;

    protected Transform _transform;
    protected float _sqrRadius;

    protected virtual void Awake() {
        _transform = transform;
        _sqrRadius = Mathf.Pow(Radius, 2);
    }

    public override GameObject GetPrefab() {
        var prefab = Resources.Load(string.Format("Misc/Attractor_{0}", "Magnet"), typeof (GameObject)) as GameObject;

        if (prefab == null)
            throw new System.IO.FileNotFoundException(string.Format("Misc/Attractor_{0}", "Magnet"));

        return prefab;
    }

    public override void Setup() {
        var go = transform.GetChild(0).gameObject;

        go.name = string.Format("Attractor_{0}", "Magnet");
        go.transform.localPosition = new Vector3(0, 0.5f, 0);
        go.transform.localEulerAngles = Vector3.zero;
    }

    public override void Init() {}

    void Update() {
        foreach (var movablePlayer in BralatraGameManager.Instance.MovablePlayers)
        {
            if (movablePlayer.Interacting)
            {
                continue;
            }

            var dif = movablePlayer.AnimatorTransform.position - _transform.position;
            if (Inverse)
            {
                dif *= -1;
            }

            var sqrDistance = dif.sqrMagnitude;

            // 0.04 is 0.2 squared, which leaves a dead zone at the centre. The fall-off uses
            // squared distances: Radius 2 and a player 1 away give 1/4, so the force is 0.75 of
            // Force per second.
            if (sqrDistance < _sqrRadius && sqrDistance > 0.04f)
            {
                dif.Normalize();
                // dif points from the magnet to the player, so the -1 factor pulls inward; Inverse
                // flips it.
                movablePlayer.ExternalForce = -1*dif*Mathf.Lerp(Force, 0, sqrDistance/_sqrRadius)*Time.deltaTime;
            }
        }
    }

    void OnDrawGizmosSelected() {
        var offset = new Vector3(0, 0.1f, 0);

        var startAngle = transform.localEulerAngles.y;

        for (float i = 0; i < 360; i += 10)
        {
            // This turns the object itself in 10-degree steps to draw 36 spokes, then restores the
            // start angle.
            transform.localEulerAngles = new Vector3(0, startAngle + i, 0);
            Gizmos.DrawLine(transform.position + offset, transform.position + transform.forward*Radius + offset);
        }

        transform.localEulerAngles = new Vector3(0, startAngle, 0);
    }
}
