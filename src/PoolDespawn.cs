/*
 * Ties a pooled runner object to its cell and returns it to the pool once it falls far enough
 * behind the player. While moving, the object and the cell copy each other's position, the
 * direction depending on whether the cell is attached. StartMoving makes the cell's rigidbodies
 * kinematic and shows the cell; StopMoving restores the saved physics settings and decides how far
 * behind the player this object may fall before despawning.
 */
using Vellatix;
using UnityEngine;

public partial class PoolDespawn : MonoBehaviour
{
    private Transform _cellTransform;
    private BralatraCell _cell;
    private Transform _transform;
    private float _t;
    private bool _isMoving;
    private bool _isFirst;
    private RigidbodyConstraints _constraints;
    private RigidbodyInterpolation _interpolation;

    /// <summary>
    /// Must be set before StartMoving, StopMoving or NeedAssociation, since they use the cached
    /// cell transform.
    /// </summary>
    public BralatraCell Cell
    {
        get
        {
            return this._cell;
        }
        set
        {
            this._cell = value;
            this._cellTransform = this._cell.transform;
        }
    }

    private void Awake()
    {
        // Outside runner mode, this object is not pooled here, so both its PoolObject and this
        // component are removed.
        if (!BralatraGameManager.IsRunner)
        {
            PoolObject po = this.GetComponent<PoolObject>();
            if (po != null)
            {
                po.enabled = false;
                Destroy(po);
            }

            Destroy(this);
            return;
        }

        this._transform = this.transform;
    }

    private void OnEnable()
    {
        this._t = 0f;
    }

    private void Update()
    {
        if (this._isMoving)
        {
            // A detached cell is carried along by this object; an attached cell leads and this
            // object follows it.
            if (!this.Cell.IsAttached)
            {
                this._cellTransform.position = this._transform.position;
            }
            else
            {
                this._transform.position = this._cellTransform.position;
            }
        }

        this._t += Time.deltaTime;
        // The despawn check runs about once per second; OnEnable resets the timer each time the
        // object is reused.
        if (this._t < 1f)
        {
            return;
        }

        this._t = 0f;

        // For example with the player at z 30 and this object at z 20, the gap is 10, which
        // despawns it after 5 but not when flagged first, which needs more than 12.
        if (SleepRunner.Instance.PlayerPos - this._transform.position.z >
            (this._isFirst ? 12 : 5))
        {
            NGUITools.SetActive(this.Cell.gameObject, false);

            // An attached cell is released and its rigidbodies restored before the object goes
            // back to the pool.
            if (this.Cell.IsAttached)
            {
                this.StopMoving();
            }

            PoolManager.Despawn(this.gameObject);
        }
    }

    public bool NeedAssociation(out Vector2 offset)
    {
        // Passes the cell transform to the two-argument NeedAssociation to get the offset.
        bool need = NeedAssociation(this._cellTransform, out offset);
        return need;
    }

    public void StartMoving()
    {
        if (!this.Cell.IsAttached)
        {
            this._cellTransform.position = this._transform.position;
        }

        this.Cell.Rigidbodies.ForEach(r =>
        {
            this._constraints = r.constraints;
            r.constraints = RigidbodyConstraints.None;
            this._interpolation = r.interpolation;
            r.interpolation = RigidbodyInterpolation.None;
            // Kinematic, sleeping bodies are not moved by physics, so only the position copying in
            // Update moves them.
            r.isKinematic = true;
            r.Sleep();
        });

		if(this.renderer != null) {
			// The object's own renderer, or else the first child renderer, is hidden when the
			// cell's special is a SpecialTrack.
			this.renderer.enabled = !(this.Cell.Special is SpecialTrack);
		} else {
			this.GetComponentInChildren<Renderer>().enabled = !(this.Cell.Special is SpecialTrack);
		}
        NGUITools.SetActive(this.Cell.gameObject, true);
        this._isMoving = true;
    }

    public void StopMoving()
    {
        this._isMoving = false;
        // The cell is placed on this object before physics takes over again.
        this._cellTransform.position = this._transform.position;

        this.Cell.Rigidbodies.ForEach(r =>
        {
            r.constraints = this._constraints;
            r.interpolation = this._interpolation;
            r.isKinematic = false;
        });

        // Objects stopped before z 12 get the larger despawn distance of 12 instead of 5.
        this._isFirst = this._transform.position.z < 12f;
    }
}
