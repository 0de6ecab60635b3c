/*
 * Drives a player-controlled movable. Each Update reads input, scales it by the speed boost and a
 * time step, and then either pushes the rigidbody with a force or, in runner mode, stores a
 * lateral force that FixedUpdate writes into velocity beside the runner's forward speed. The
 * Interacting flag, set by the teleport and win sequences, freezes other players and this one's
 * steering while coroutines move the animator transform directly. Game-over methods set a flag
 * that halts movement, and the win coroutine walks the player onto the finish of the cell stored
 * by GoBed.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Vellatix;
using UnityEngine;

public class MovablePlayer : BralatraMovable
{
    /// <summary>
    /// Scales the runner-mode lateral force that FixedUpdate copies into velocity.x. Outside runner
    /// mode, the force passed to AddForce is multiplied by 30000 instead.
    /// </summary>
    private const float RunnerForceFactor = 75;

    [UnityEngine.SerializeField]
    private MovableGroup _group = MovableGroup.Red;

    private Rigidbody myRigidbody;

    [HideInInspector]
    public float Speed = 1f;

    [HideInInspector]
    public Vector3 ExternalForce = Vector3.zero;

    public Vector3 ExternalVelocity = Vector3.zero;
    private float _animSpeed;
    private float _wait;
    /// <summary>
    /// Static, so it is shared by every player, and holds the frame number of the last speed-up
    /// tick.
    /// </summary>
    private static int _speedUpFrame;
    private BralatraCell _cell;
    public static readonly int BedHrap = Animator.StringToHash("Base Layer.Hrap");

    public override MovableGroup Group
    {
        get { return _group; }
        set
        {
            // A value whose integer form is above 3 is ignored, and the group stays unchanged.
            if ((int) value > 3)
                return;

            _group = value;
        }
    }

    public Rigidbody MyRigidbody
    {
        get { return myRigidbody; }
    }


    public bool Interacting { get; private set; }

    [HideInInspector]
    public Transform Foot;

    private Vector3 _lastPos = Vector3.zero;
    private float _curRotVel;
    private float _curAnimVel;
    private float _lstAnimVel;

    public bool CanFinish
    {
        // False once any game-over path has run, or while a teleport or win sequence is active.
        get { return !_gameOver && !Interacting; }
    }

    /// <summary>
    /// Remaining distance in world units for ExternalVelocity. Update subtracts the distance moved
    /// each frame and clears ExternalVelocity once this is zero or below.
    /// </summary>
    public float ExtVeloDuration;
    private GameObject _fireGo;
    private ParticleEmitter _fire;
    private Vector3 _velocity;

    public void GoBed(BralatraCell cell)
    {
        // DoWin reads this cell's Special as the finish, so it has to be set before the win
        // sequence starts.
        _cell = cell;
    }

    public void Teleport(SpecialTeleport target)
    {
        // Set first so that other players stand still in their Update during the teleport. DoTp
        // clears it.
        Interacting = true;

		target.ReadyToAccept(ID);

		// Distance to the target truncated toward zero (7.9 becomes 7) and added to each teleport
		// achievement.
		int blen = (int)(target.transform.position - _animatorTransform.position).magnitude;

		PlayGameServices.incrementAchievement ("ACHIEVEMENT_ID_TELEPORT_1", blen);
		PlayGameServices.incrementAchievement ("ACHIEVEMENT_ID_TELEPORT_2", blen);
		PlayGameServices.incrementAchievement ("ACHIEVEMENT_ID_TELEPORT_3", blen);
		PlayGameServices.incrementAchievement ("ACHIEVEMENT_ID_TELEPORT_4", blen);

        Animator.SetBool("TP", true);
		StartCoroutine("DoTp", target.transform.position);
    }

    /// <summary>
    /// Raises the animator transform from y 0 to 5 over about half a second, jumps to the target's
    /// x and z, lowers it over the same time and snaps it to y 0. The loops step by frame time, so
    /// the peak can fall short: a last step at i 0.48 gives y 4.8.
    /// </summary>
    IEnumerator DoTp (Vector3 tgt)
    {

        Vector3 position = new Vector3();
        float dt = 0.5f;
        float dist = 5f;

        for(float i=0f; i<dt; i+=Time.deltaTime) {

            position = _animatorTransform.position;
            position.y = Mathf.Lerp(0f, dist, i/dt);
            _animatorTransform.position = position;

            yield return new WaitForEndOfFrame();
        }

        // Keeps the height reached at the top while moving horizontally.
        position.x = tgt.x;
        position.z = tgt.z;
        _animatorTransform.position = position;

        for(float i=dt; i>0f; i-=Time.deltaTime) {

            position = _animatorTransform.position;
            position.y = Mathf.Lerp(0f, dist, i/dt);
            _animatorTransform.position = position;

            yield return new WaitForEndOfFrame();
        }

        position.y = 0f;
        _animatorTransform.position = position;

        Interacting = false;
        Animator.SetBool("TP", false);
    }

    protected override void Update()
    {
        _rbForce = Vector3.zero;
        currentBase = Animator.GetCurrentAnimatorStateInfo(0);

        // True if any other player is teleporting or winning. This check comes before every other
        // exit, so the freeze applies even during loading or game over.
        bool i = BralatraGameManager.Instance.MovablePlayers.Any(p => p.ID != ID && p.Interacting);

        if (i)
        {
            _animSpeed = 0f;
            Animator.SetFloat("WalkSpeed", 0f);
            return;
        }

        if (BralatraGameManager.IsFinished)
        {
            return;
        }

        if (NguiLoading.StillLoading)
        {
            return;
        } // no running while loading

        if (nGuiComics.ComicsRunning || Tutorials.IsRunning)
        {
            Animator.SetFloat("WalkSpeed", 0f);
            // Zeroing velocity keeps the body from sliding while comics or tutorials play.
            myRigidbody.velocity = Vector3.zero;
            return;
        }

        if (_gameOver)
            return;

        if (_finished)
            return;


        if (Time.timeScale < 0.1f)
            return;

		if (BralatraGameManager.SpeedUpTime > 0)
		{
			// The timer is shared, so only the first player to update in a frame counts it down.
			if (_speedUpFrame != Time.frameCount)
				BralatraGameManager.SpeedUpTime -= Time.deltaTime;
			_speedUpFrame = Time.frameCount;
			// Doubles movement during the boost, and the fire object is activated on the first
			// boosted frame.
			Speed = 2;
			if (!_fireGo.activeSelf)
				_fireGo.SetActive (true);
			_fire.emit = true;
		}
		else
		{
			Speed = 1;
			_fire.emit = false;
		}
        Vector3 movement = BralatraInputManager.Instance.Input.Direction * Speed * BralatraInputManager.Instance.Input.MagnitudeCorrection;

        // Runner mode scales by the fixed step because FixedUpdate consumes the result. Otherwise
        // the frame step scales the per-frame force.
        if (BralatraGameManager.IsRunner)
            movement *= Time.fixedDeltaTime;
        else
            movement *= Time.deltaTime;

        float m = BralatraInputManager.Instance.Input.Magnitude;

        // Below 0.05 input, animation speed decays at 3 per second, so 0.6 reaches 0 in 0.2 s.
        // Otherwise it takes the input magnitude directly.
        if (m < 0.05f && _animSpeed > 0f)
        {
            _animSpeed -= Time.deltaTime * 3;
            _animSpeed = Mathf.Clamp01(_animSpeed);
        }
        else
		{
            _animSpeed = m;
		}

        if (!Interacting)
        {
            // Input above 0.05 adds the player's own movement to the external pushes. Below that,
            // only external force and velocity act.
            if (m > 0.05f)
                if (!BralatraGameManager.IsRunner)
                    myRigidbody.AddForce((movement + ExternalForce + ExternalVelocity) * 30000.0f);
                else
                {
                    _rbForce = (movement + ExternalForce + ExternalVelocity)*RunnerForceFactor;
                }
            else 
				if (!BralatraGameManager.IsRunner)
                    myRigidbody.AddForce((ExternalForce + ExternalVelocity) * 30000.0f);
                else
                {
                    _rbForce = (ExternalForce + ExternalVelocity) * RunnerForceFactor;
                }

            if (ExtVeloDuration > 0f)
            {
                // Counts down by the distance travelled since the last frame, so a stationary
                // player keeps the external velocity.
                ExtVeloDuration -= (_lastPos - _animatorTransform.position).magnitude;
            }
            else
            {
                ExternalVelocity = Vector3.zero;
            }
		} 
        // Cleared on each update that gets this far, so a caller has to set it every frame it
        // should act.
        ExternalForce = Vector3.zero;

        _lastPos = _animatorTransform.position;

        if (_wait > 0)
            _wait -= Time.deltaTime;

        if (m > 0.05f && !Interacting)
        {
            // Smooths the yaw toward the movement direction over 0.15 s. Weak input skips this, so
            // the heading holds.
            float deg = Quaternion.LookRotation(movement).eulerAngles.y;
            _animatorTransform.eulerAngles = new Vector3(0f, Mathf.SmoothDampAngle(_animatorTransform.eulerAngles.y, deg, ref _curRotVel, 0.15f), 0f);
        }

        // Maps animation speed through 1 - e^(-16x), so 0.1 gives about 0.80 and 0.3 about 0.99,
        // then smooths the result over 0.1 s.
        _lstAnimVel = Mathf.SmoothDamp(_lstAnimVel, 1f - Mathf.Exp(-16 * _animSpeed), ref _curAnimVel, 0.1f);
        Animator.SetFloat("WalkSpeed", _lstAnimVel);
    }

    Vector3 _rbForce = Vector3.zero;

    void FixedUpdate()
    {
        if (!BralatraGameManager.IsRunner)
            return;
        if (_gameOver)
            return;
        if (nGuiComics.ComicsRunning)
            return;
        
        // Velocity is cleared before it is read, so y is zero on every runner step, and while
        // interacting the body stays still.
        myRigidbody.velocity = Vector3.zero;
        if (Interacting)
            return;
            
        _velocity = myRigidbody.velocity;
        // Forward z comes from the runner's speed, and sideways x comes from the force Update
        // stored.
        _velocity.z = SleepRunner.Instance.PlayerSpeed;
        
        _velocity.x = _rbForce.x;
        
        myRigidbody.velocity = _velocity;
    }

    public override GameObject GetPrefab()
    {
        // The group name completes the asset name, so the Red group loads FinishPlayer/PlayerRed.
        // A missing asset throws.
        string name = string.Format("Player{0}", Group);
        var res = Resources.Load(string.Format("FinishPlayer/{0}", name), typeof (GameObject)) as GameObject;
        if (res == null)
        {
            throw new FileNotFoundException(name);
        }

        return res;
    }

    public override void Setup()
    {
        //Inner bus TClone
        var c = transform.GetChild(0).gameObject;
        c.name = string.Format("Player{0}", Group);
        c.transform.localPosition = Vector3.zero;

        //Rotation
        var v = transform.localRotation.eulerAngles;
        // The parent must carry a BralatraCell. Its Rotation sets the child's yaw, while x and z
        // keep this transform's local angles.
        v.y = transform.parent.GetComponent<BralatraCell>().Rotation;
        transform.GetChild(0).localRotation = Quaternion.Euler(v);
    }

    protected override void OnAwake()
    {
        myRigidbody = GetComponentInChildren<Rigidbody>();
        var fireObj = transform.FindRecursive("Fire");
        _fireGo = fireObj.gameObject;
        // The object found as Fire needs a first child with a ParticleEmitter, which Update
        // toggles during speed boosts.
        _fire = _fireGo.transform.GetChild (0).GetComponent<ParticleEmitter> ();
		Foot = transform.FindRecursive("Bip001 L Foot");

		// Runner movement comes from velocity alone, so root motion is off.
		if (BralatraGameManager.IsRunner)
			Animator.applyRootMotion = false;
    }

    public override void GameOver(Animator animator, AudioSource wizg)
    {
        _gameOver = true;
        // Stored for DoGameOver, which animates this animator and plays this sound.
        _catAnimator = animator;
        _catWizg = wizg;

        if (BralatraGameManager.IsRunner)
        {
            myRigidbody.velocity = Vector3.zero;
            myRigidbody.isKinematic = true;
        }

		PlayGameServices.incrementAchievement ("ACHIEVEMENT_ID_GAME_OVER", 1);

        StartCoroutine("DoGameOver");
    }

    public void GameOverBurn()
    {
        _gameOver = true;
		if (BralatraGameManager.IsRunner)
		    myRigidbody.velocity = Vector3.zero;

		PlayGameServices.incrementAchievement ("ACHIEVEMENT_ID_GAME_OVER", 1);

        // Unlike GameOver, this keeps the body dynamic outside runner mode and starts no
        // coroutine.
        Animator.SetBool("Burn", true);
    }

    public void GameOverFall()
    {
        _gameOver = true;
        PlayGameServices.incrementAchievement ("ACHIEVEMENT_ID_GAME_OVER", 1);        
        
        Animator.SetBool("Burn", true);
        Animator.applyRootMotion = false;
        // With every collider disabled and root motion off, the body no longer collides.
        GetComponentsInChildren<Collider>().ForEach (delegate(Collider c) {
            c.enabled = false;
        });
        myRigidbody.velocity = Vector3.zero;
    }

    public void GameOverMonster()
    {
        _gameOver = true;

		PlayGameServices.incrementAchievement ("ACHIEVEMENT_ID_GAME_OVER", 1);

        Animator.SetBool("Burn", true);
        // A kinematic body stops physics from moving the player.
        myRigidbody.isKinematic = true;
    }

    private IEnumerator DoGameOver()
    {
        //Wait fot targets position change
        yield return new WaitForEndOfFrame();
        // The other animator starts, and its sound follows 0.1 s later.
        _catAnimator.SetBool("Do", true);
        _catWizg.PlayDelayed(0.1f);
        Animator.SetBool("GameOver", true);

        var tr = _catAnimator.transform;
        var relPos = -_animatorTransform.position + tr.position;
        relPos.y = 0f;
        // The rotation target is the yaw of the flattened vector from the player to that
        // transform. Each frame it turns 5 × deltaTime of the remaining angle until it is within 3
        // degrees.
        float deg = Quaternion.LookRotation(relPos).eulerAngles.y;
        while (Math.Abs(tr.localEulerAngles.y - deg) > 3f)
        {
            tr.localEulerAngles = new Vector3(0f, Mathf.LerpAngle(tr.localEulerAngles.y, deg, 5f * Time.deltaTime), 0f);
            yield return new WaitForEndOfFrame();
        }
    }

    protected override void OnWin()
    {
        // Red players skip the win sequence entirely.
        if (Group == MovableGroup.Red)
            return;
        Interacting = true;
        StartCoroutine("DoWin");
    }


    private IEnumerator DoWin()
    {
        _animSpeed = 0f;
        Animator.SetFloat("WalkSpeed", 0f);

        var finish = _cell.Special as SpecialFinish;
        var tr = finish.transform;
        // Picks the turn animation from the sign of the shortest yaw difference, the way the turn goes.
        bool toRight = Mathf.DeltaAngle(_animatorTransform.localEulerAngles.y, tr.localEulerAngles.y) > 0f;
        Animator.SetInteger("BedTurn", toRight ? 1 : -1);
        Animator.applyRootMotion = false;

		var rnrOffset = Vector3.zero;
		if (BralatraGameManager.IsRunner) {
			// Runner mode waits one second with root motion off, and then the final snap adds 0.24
			// in z.
			rnrOffset = new Vector3 (0, 0, 0.24f);

			yield return new WaitForSeconds (1f);
			Animator.applyRootMotion = true;
		} else {
	        // Blends toward the finish's yaw and position by a factor t that reaches 1 after about
	        // a second. The loop breaks early within 3 degrees and 0.05 units, since 0.0025 is
	        // 0.05 squared.
	        float t = 0f;
	        while (t < 1f)
	        {
	            _animatorTransform.localEulerAngles = new Vector3(0f, Mathf.LerpAngle(_animatorTransform.localEulerAngles.y, tr.localEulerAngles.y, t), 0f);
	            _animatorTransform.position = Vector3.Lerp(_animatorTransform.position, tr.position, t);
	            if (Math.Abs(tr.localEulerAngles.y - _animatorTransform.localEulerAngles.y) < 3f)
	            {
	                if ((_animatorTransform.position - tr.position).sqrMagnitude < 0.0025f)
	                {
	                    break;
	                }
	            }
	            yield return new WaitForEndOfFrame();
	            t += Time.deltaTime;
	        }
		}

        // Snaps exactly onto the finish in both modes, removing any leftover blend offset.
        _animatorTransform.localRotation = tr.localRotation;
        _animatorTransform.position = tr.position + rnrOffset;

        if (Animator != null)
        {
            Animator.SetBool("Sleep", true);
            Animator.applyRootMotion = true;
            // _finished makes Update return early from now on.
            _finished = true;
        }
    }

    private IEnumerator DoImpact()
    {
        // After 0.7 s, clears the game-over, interacting and Impact flags, letting the player move
        // again.
        yield return new WaitForSeconds(0.7f);
        _gameOver = false;
        Interacting = false;
        Animator.SetBool("Impact", false);
    }
}
