/*
 * Links two teleports of the same colour group. Each finds its partner's SpecialTeleport through
 * the partner's parent cell, and a player entering one is sent to the other. _reserved holds the
 * ID of the player occupying a pad, or -1, and a teleport happens only when both pads are free.
 * One-way pads with CanTeleport off look up no partner and ignore entries.
 */
using System.IO;
using System.Linq;
using UnityEngine;

public class SpecialTeleport : BralatraSpecial
{
    [SerializeField] private SpecialTeleport _otherSide;
    [SerializeField] private MovableGroup _group = MovableGroup.Red;
    [SerializeField] private bool _canTeleport = true;
    private int _reserved = -1;

    public bool CanTeleport
    {
        get { return _canTeleport; }
        set { _canTeleport = value; }
    }

    public MovableGroup Group
    {
        get { return _group; }
        set
        {
            // Ignore is rejected so a teleport always stays in a real group.
            if (value == MovableGroup.Ignore)
            {
                return;
            }
            _group = value;
        }
    }

    private void Awake()
    {
        if (!CanTeleport)
            return;

        var teleports = FindObjectsOfType<SpecialTeleport>();
        // Every other teleport in the scene with the same group; with three or more, the first one
        // found wins and a warning is logged.
        teleports = teleports.Where(t => t.Group == _group && t.GetInstanceID() != GetInstanceID()).ToArray();
        if (teleports.Length == 0)
            return;

        if (teleports.Length > 1)
        {
            Debug.LogWarning("More then two teleports of one group on scene");
        }
        // The partner is taken from its cell's Special, not from the found component directly.
        _otherSide = teleports[0].transform.parent.GetComponent<BralatraCell>().Special as SpecialTeleport;
    }

    public override GameObject GetPrefab()
    {
        // Builds the resource name: a bidirectional red pad loads TP/TpBidirectRed, and a one-way
        // red one loads TP/TpXRed.
        var name = _canTeleport ? "TpBidirect" : "TpX";
        name += _group.ToString();
        var go = Resources.Load(string.Format("TP/{0}", name), typeof(GameObject)) as GameObject;
        if (go == null)
        {
            throw new FileNotFoundException(name);
        }
        return go;
    }

    public override void Setup()
    {
        var g = transform.GetChild(0).gameObject;
        g.name = (_canTeleport ? "TpBidirect" : "TpX") + _group.ToString();
        g.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Same pairing as Awake but from a given list; it logs a warning when no partner exists.
    /// </summary>
    public void SetOtherSide(SpecialTeleport[] teleports)
    {
        teleports = teleports.Where(t => t.Group == _group && t.GetInstanceID() != GetInstanceID()).ToArray();
        if (teleports.Length == 0)
        {
            Debug.LogWarning("No pair for Teleport found");
            return;
        }
        if (teleports.Length > 1)
        {
            Debug.LogWarning("More then two teleports of one group on scene");
        }
        _otherSide = teleports[0].transform.parent.GetComponent<BralatraCell>().Special as SpecialTeleport;
    }

    public override void Init()
    {
        Awake();
    }

    /// <summary>
    /// Marks this pad as taken by the given id, so nobody can teleport from here or from its
    /// partner until that player leaves.
    /// </summary>
    public void ReadyToAccept(int id)
    {
        _reserved = id;
    }

    private void OnTriggerEnter(Collider col)
    {
        if (!CanTeleport)
        {
            return;
        }
        var pl = col.transform.parent.GetComponent<MovablePlayer>();
        if (pl != null && _reserved == -1 && _otherSide._reserved == -1)
        {
            _reserved = pl.ID; //NOTE: we will set as free in OnTriggerExit by player id
            pl.Teleport(_otherSide);
        }
    }

    private void OnTriggerExit(Collider col)
    {
        var pl = col.transform.parent.GetComponent<MovablePlayer>();
        // Only the player that reserved the pad frees it.
        if (pl != null && _reserved == pl.ID)
        {
            _reserved = -1; //NOTE: invalid player id
        }
    }
}
