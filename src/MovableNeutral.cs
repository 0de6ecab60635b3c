/*
 * A movable that belongs to no side. Its Group reads Ignore and discards writes, its update only
 * samples the animator's current and next base-layer states, and winning or losing does nothing.
 * Setup renames the first child, centres it and turns it to the parent cell's rotation.
 */
using System.IO;
using UnityEngine;

public class MovableNeutral : BralatraMovable
{
    private float lr;

    public override MovableGroup Group
    {
        get { return MovableGroup.Ignore; }
        set
        {
        }
    }

    protected override void Update()
    {
        if (Animator != null)
            currentBase = Animator.GetCurrentAnimatorStateInfo(0);
        if (Animator != null)
            nextBase = Animator.GetNextAnimatorStateInfo(0);
    }

    public override GameObject GetPrefab()
    {
        // Loads the fixed bird prefab from Resources, and a missing asset throws instead of
        // returning null.
        var res = Resources.Load(string.Format("Misc/{0}", "NeutralBird"), typeof (GameObject)) as GameObject;
        if (res == null)
        {
            throw new FileNotFoundException("NeutralBird");
        }

        return res;
    }

    public override void Setup()
    {
        //Inner bus TClone
        var c = transform.GetChild(0).gameObject;
        c.name = "NeutralBird";
        c.transform.localPosition = Vector3.zero;

        //Rotation
        var v = transform.localRotation.eulerAngles;
        // Assumes the parent carries a BralatraCell; its Rotation becomes the child's yaw.
        v.y = transform.parent.GetComponent<BralatraCell>().Rotation;
        transform.GetChild(0).localRotation = Quaternion.Euler(v);
    }

    protected override void OnWin()
    {
    }

    public override void GameOver(Animator animator, AudioSource wizg)
    {
    }
}
