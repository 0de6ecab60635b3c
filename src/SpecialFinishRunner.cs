/*
 * Finish tile for the runner level. It supplies the finish prefab. When a player who can finish
 * stands in its trigger, it puts that player to bed in the cell it sits under, closes its door and
 * asks the game manager to check whether everyone has finished.
 */
using System.IO;
using UnityEngine;
using System;
using Object = UnityEngine.Object;

public class SpecialFinishRunner : SpecialFinish
{
    [SerializeField]
    [HideInInspector]
    public bool Use5Cells;

    private RunnerFinishDoor _door;

    public override GameObject GetPrefab()
    {
        var res = "RunnerFinish";
        if (Use5Cells)
        {
            res += "_5Cells";
        }
        var obj = Resources.Load(string.Format("FinishPlayer/{0}", res), typeof(GameObject)) as GameObject;
        if (obj == null)
        {
            // A missing prefab throws with the resource name, for example "RunnerFinish_5Cells".
            throw new FileNotFoundException(res);
        }
        return obj;
    }

    protected override void Awake()
    {
        _door = GetComponentInChildren<RunnerFinishDoor>();
    }

    /// <summary>
    /// These empty overrides mean the base class bodies for enabling and disabling do not run here.
    /// </summary>
    protected override void OnEnable()
    {
    }

    protected override void OnDisable()
    {
    }

    private void OnTriggerStay(Collider col)
    {
        var movablePlayer = col.transform.parent.GetComponent<MovablePlayer>();
        if (movablePlayer != null && movablePlayer.CanFinish)
        {
            // The finish must sit directly under a BralatraCell.
            var cell = transform.parent.GetComponent<BralatraCell>();
            movablePlayer.GoBed(cell);
            _door.Close();
            BralatraGameManager.Instance.CheckAllFinished();
        }
    }
}
