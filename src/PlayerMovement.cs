/*
 * Drives a 2D player body through movement modes chosen by currentState: jump-and-dash, gravity
 * flipping, fixed diagonal zigzag, a scripted hold and dead. Update detects a switch by comparing
 * against lastState, runs that mode's Init once, then its per-frame wall check. FixedUpdate sets
 * velocity for the active mode. Input handlers toggle flapHeld and raise events, and jumpInput
 * picks a ground jump or an air dash. The dash, dash-unlock and scripted coroutine handles are
 * kept so a restart stops the old run first; death stops the dash and scripted ones.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class PlayerMovement : MonoBehaviour
{
	public delegate void OnPlayerDeathReset();
	public delegate void OnPlayerJumpInput();
	public delegate void OnPlayerPause();

	public event OnPlayerJumpInput PlayerHitInputEvent;
	public event OnPlayerPause PlayerPauseEvent;
	public event OnPlayerDeathReset PlayerDeathResetEvent;
	public event Action<EPlayerMovementState> PlayerSwitchStateEvent;




	/// <summary>
	/// This scales the forward speed only while inJumpRefresh is set; InJumpPad supplies the value.
	/// </summary>
	private float forwardSpeedModifier = 1;

	#region Base Parameters

	[SerializeField] private bool playerControlled = true;
	private float forwardSpeed;
	private float diagonalY;
	private float gravityForce;
	private float maxYSpeed;

	/// <summary>
	/// InitJumpDash overwrites both dash values with 15 and 0.2.
	/// </summary>
	private float dashSpeed = 8;
	private float dashDuration = 0.5f;

	[SerializeField] public bool isTutorial;
	[SerializeField] private SpriteRenderer playerSprite;
	[SerializeField] private AudioSource deathExplosionSFX;
	[SerializeField] private ParticleSystem deathParticles;

	#endregion



	#region State Jump Dash

	private float jumpSpeed;
	private float stepUpPercentage = 0.8f;
	public float maxStepHeight = 0.15f;


	public LayerMask groundLayer;
	public LayerMask jumppadLayer;

	/// <summary>
	/// One air dash per landing: it is cleared when used and restored on ground contact, by
	/// InitJumpDash, or 0.1 s after InJumpPad.
	/// </summary>
	private bool hasDash;
	/// <summary>
	/// Set by InJumpPad; cleared on landing once no unlock is pending, or when a dash ends.
	/// </summary>
	private bool inJumpRefresh;
	/// <summary>
	/// While true, MovementJumpFixedTick leaves x velocity to the dash coroutine.
	/// </summary>
	private bool inDash;

	#endregion

	#region References

	private EPlayerMovementState currentState = EPlayerMovementState.JumpDash;
	/// <summary>
	/// lastState lags currentState by one Update, which is how a mode switch is detected.
	/// </summary>
	private EPlayerMovementState lastState = EPlayerMovementState.JumpDash;
	/// <summary>
	/// This is the mode to return to when a scripted hold ends.
	/// </summary>
	private EPlayerMovementState preScriptedState = EPlayerMovementState.JumpDash;

	private Rigidbody2D rb;
	private bool flapHeld;
	private bool inputSubscribed;

	private Coroutine _dashCoroutine;
	private Coroutine _dashUnlockCoroutine;
	private Coroutine _scriptedCoroutine;

	public Player_InputAction inputActions;
	private TrailRenderer trail;

	private Vector2 smoothedVelocity;
	private CapsuleCollider2D PlayerCollider;

	private ContactFilter2D wallRightFilter;
	private ContactFilter2D wallRightSlopeFilter;

	#endregion 


	private void OnEnable()
	{
		// Awake, which runs before OnEnable, has already created inputActions here.
		inputActions.Player_InGame.Enable();

		// The handlers stay on the actions, which OnDisable switches off, so they are added once.
		if (playerControlled && !inputSubscribed)
		{
			inputSubscribed = true;
			inputActions.Player_InGame.OneBtn.performed += ctx =>
			{
				// Ignore presses when over UI
				if (ctx.control.device is Mouse || ctx.control.device is Touchscreen)
				{
					if (EventSystem.current.IsPointerOverGameObject()) 
						return;
				}

				// flapHeld flips on every press instead of tracking a held button; the gravity and
				// zigzag modes read it to choose up or down.
				flapHeld = !flapHeld;
				PlayerHitInputEvent?.Invoke();
				
				if (currentState == EPlayerMovementState.JumpDash)
				{
					jumpInput();
				}
			};

			inputActions.Player_InGame.DeathScreenReset.performed += ctx =>
			{
				if (currentState == EPlayerMovementState.Dead)
				{
					PlayerDeathResetEvent?.Invoke();
				}
			};
		}

		
	}

	private void OnDisable()
	{
		inputActions.Player_InGame.Disable();
	}

	void Awake()
	{
		inputActions = new Player_InputAction();
		trail = GetComponent<TrailRenderer>();
		rb = GetComponent<Rigidbody2D>();
		PlayerCollider = GetComponent<CapsuleCollider2D>();

		lastState = currentState;
	}

	// Start is called before the first frame update
	void Start()
    {
		wallRightFilter = new ContactFilter2D();
		wallRightFilter.SetLayerMask(groundLayer);
		// Contact normals from 135° to 225° point mostly left, so this keeps contacts with a wall
		// ahead of a player moving right.
		wallRightFilter.SetNormalAngle(135f, 225f);
		wallRightFilter.useLayerMask = true;
		wallRightFilter.useNormalAngle = true;

		wallRightSlopeFilter = new ContactFilter2D();
		wallRightSlopeFilter.SetLayerMask(groundLayer);
		// This is a narrower band of 157.5° to 202.5°, so slopes whose normals tilt more than
		// 22.5° from straight left are not treated as walls.
		wallRightSlopeFilter.SetNormalAngle(180f - 180f/8, 180f + 180f/ 8);
		wallRightSlopeFilter.useLayerMask = true;
		wallRightSlopeFilter.useNormalAngle = true;

		// Start runs the Init directly because Awake made lastState equal currentState, so
		// Update's change check would not fire for the first mode.
		switch (currentState)
		{
			case EPlayerMovementState.ZipZap: InitZipZap(); break;
			case EPlayerMovementState.Gravity: InitGravity(); break;
			case EPlayerMovementState.JumpDash: InitJumpDash(); break;
			case EPlayerMovementState.Dead: break;
			case EPlayerMovementState.Scripted: Debug.LogError("Player Started Scripted"); break;
		}
	}

	// Update is called once per frame
	void Update()
	{
		float deltaTime = Time.deltaTime;
		// This is true only on the first Update after updateState changes the mode; a state set
		// and restored within one frame, as in a tutorial death, shows no change.
		bool transitionState = currentState != lastState;
		switch (currentState)
		{
			case EPlayerMovementState.ZipZap:
				if (transitionState)
					InitZipZap();

				ZipZapTick(deltaTime);
				break;

			case EPlayerMovementState.Gravity:
				if (transitionState)
					InitGravity();

				GravityTick(deltaTime);
				break;

			case EPlayerMovementState.JumpDash:
				if (transitionState)
					InitJumpDash();

				MovementJumpTick(deltaTime);
				break;

			case EPlayerMovementState.Scripted:
				if (transitionState)
					InitScripted();

				ScriptedJumpTick(deltaTime);
				break;

			case EPlayerMovementState.Dead: break;
		}

		lastState = currentState;
	}

	/// <summary>
	/// There is no Scripted or Dead case, so in those states velocity is left to the physics engine
	/// and to coroutines.
	/// </summary>
	private void FixedUpdate()
	{
		switch (currentState)
		{
			case EPlayerMovementState.JumpDash: MovementJumpFixedTick(); break;
			case EPlayerMovementState.Gravity: GravityFixedTick(); break;
			case EPlayerMovementState.ZipZap: ZipZapFixedTick(); break;
		}
	}

	#region INIT Code

	private void InitGravity()
	{
		rb.bodyType = RigidbodyType2D.Dynamic;
		forwardSpeed = 8f;
		gravityForce = 5f;
		rb.gravityScale = gravityForce;
		maxYSpeed = 8f;

		transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, 45f));

		// Coming from JumpDash, flapHeld is forced true so the new mode starts heading upward.
		if (lastState == EPlayerMovementState.JumpDash)
		{
			flapHeld = true;
		}
	}

	private void InitZipZap()
	{
		rb.bodyType = RigidbodyType2D.Dynamic;
		rb.gravityScale = 0f;

		forwardSpeed = 8f;
		diagonalY = 8;

		transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, 45f));

		if (lastState == EPlayerMovementState.JumpDash)
		{
			flapHeld = true;
		}
	}
	private void InitJumpDash()
	{
		rb.bodyType = RigidbodyType2D.Dynamic;
		rb.gravityScale = 3f;
		forwardSpeed = 7f;
		jumpSpeed = 10f;

		dashSpeed = 15;
		dashDuration = 0.2f;

		transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));

		hasDash = true;

		// If a dash were left running, it would keep overwriting x velocity with the old dash
		// values.
		if (_dashCoroutine != null)
		{
			StopCoroutine(_dashCoroutine);
		}
		inDash = false;
	}

	private void InitScripted()
	{
		rb.bodyType = RigidbodyType2D.Dynamic;
	}

	#endregion

	#region Ticks

	private void GravityTick(float deltaTime)
	{
		// Uses the wide wall filter; in this mode any wall contact ahead that is not near a jump
		// pad kills the player.
		if (checkInFront(45f, slopeChecking: false, false))
		{
			PlayerDied();
			return;
		}
	}

	private void ZipZapTick(float deltaTime)
	{
		if (checkInFront(45f, slopeChecking: false, false))
		{
			PlayerDied();
			return;
		}
	}

	private void MovementJumpTick(float deltaTime)
	{
        // Landing restores the dash, but inJumpRefresh is cleared only when no unlock is pending,
        // so the jump pad's speed modifier survives its first 0.1 s.
        if (isGrounded())
        {
			hasDash = true;
			if (_dashUnlockCoroutine == null)
				inJumpRefresh = false;
        }

		checkStepUp();
		// The narrow filter lets ramps be run up instead of counting as walls.
		if (checkInFront(0, true, true))
		{
			PlayerDied();
			return;
		}

	}

	private void ScriptedJumpTick(float deltaTime)
	{
		if (checkInFront(0, true, false))
		{
			PlayerDied();
			return;
		}
	}

	#endregion


	#region Movement Fixed Tick

	private void MovementJumpFixedTick()
	{

		if (!inDash)
			rb.linearVelocityX = inJumpRefresh ? forwardSpeed * forwardSpeedModifier : forwardSpeed;

		// A factor of 0.95 moves 95% of the way to the current velocity each physics step, so the
		// smoothing is light.
		smoothedVelocity = Vector2.Lerp(smoothedVelocity, rb.linearVelocity, 0.95f); // adjust for responsiveness
		if (smoothedVelocity.magnitude > 0.1f)
		{
			// flatten y if too small for visual stability
			float filteredY = Mathf.Abs(smoothedVelocity.y) >= 1f ? smoothedVelocity.y : 0f;

			Vector2 filteredVelocity = new Vector2(smoothedVelocity.x, filteredY);
			Vector2 direction = filteredVelocity.normalized;
			float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

			// angle minus 90, clamped to -180..0: moving straight right gives -90, straight up 0
			// and straight down -180; the turn is capped at 500° per second.
			Quaternion targetRotation = Quaternion.Euler(0f, 0f, Mathf.Clamp(angle - 90f, -180f, 0f));
			transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, Time.fixedDeltaTime * 500f);
		}
	}

	void GravityFixedTick()
	{
		// rotatingUp means vertical velocity already matches the flap direction; gravity flips
		// sign with flapHeld and is 1.3 times stronger while reversing, e.g. flapHeld while
		// falling gives a scale of -6.5.
		bool rotatingUp = flapHeld ? rb.linearVelocityY > 0f : rb.linearVelocityY < 0f;

		float newGravityScale = flapHeld ? -gravityForce : gravityForce;
		rb.gravityScale = rotatingUp ? newGravityScale : newGravityScale * 1.3f;

		rb.linearVelocityX = forwardSpeed;

		// Vertical speed is capped at 8 while moving the chosen way and at 10 while still
		// reversing.
		float maxSpeedY = rotatingUp ? maxYSpeed : 10f;

		rb.linearVelocityY = Mathf.Clamp(rb.linearVelocityY, -maxSpeedY, maxSpeedY);
	}

	void ZipZapFixedTick()
	{
		// ZipZap ignores gravity and sets both axes every step: 8 to the right and ±8 vertically,
		// a fixed 45° path.
		float yDir = flapHeld ? diagonalY : -diagonalY;

		rb.linearVelocity = new Vector2(forwardSpeed, yDir);
	}

	#endregion


	public bool isGrounded()
	{
		Vector2 colliderCenter = new Vector2(transform.position.x + PlayerCollider.offset.x, transform.position.y + PlayerCollider.offset.y);
		float halfHeight = PlayerCollider.size.y / 4;
		Vector2 topHalf = new Vector2(colliderCenter.x, colliderCenter.y - halfHeight);
		Vector2 castSize = new Vector2(PlayerCollider.size.x, 0.05f);
		float distance = 0.3f;

		// A thin box as wide as the collider starts size.y/4 below its centre and is cast 0.3
		// units down against groundLayer.
		RaycastHit2D hit = Physics2D.BoxCast(topHalf, castSize, 0f, Vector2.down, distance, groundLayer);

		return hit.collider != null;
	}

	public bool checkInFront(float angle, bool slopeChecking, bool canStepUp)
	{
		// IsTouching is a cheap early exit before the individual contact points are collected.
		bool check = slopeChecking ? rb.IsTouching(wallRightSlopeFilter) : rb.IsTouching(wallRightFilter);
		if (!check)
			return false;

		var allHits = new System.Collections.Generic.List<ContactPoint2D>();
		ContactFilter2D filter = slopeChecking ? wallRightSlopeFilter : wallRightFilter;


		rb.GetContacts(filter, allHits);

		if (allHits.Count == 0)
			return false;


        foreach (var hitPoint in allHits)
        {
            // A contact within 0.1 units of a jump pad cancels the whole wall hit, so pads placed
            // on walls can be touched without dying.
            if (Physics2D.OverlapCircle(hitPoint.point, 0.1f, jumppadLayer) != null)
            {  return false; }
        }

        return true;
	}

	bool isCoveredByBouncePad(RaycastHit2D hitPoint)
    {
		// This is the same jump-pad overlap test as in checkInFront, taken from a raycast hit.
		return Physics2D.OverlapCircle(hitPoint.point, 0.1f, jumppadLayer) != null;
	}

	public bool checkStepUp()
	{
		return false;
	}

	/// <summary>
	/// Cancels any dash, turns on the speed modifier, and schedules the dash to return after 0.1 s,
	/// replacing any unlock already pending.
	/// </summary>
	public void InJumpPad(float newSlowdownValue)
	{
		inJumpRefresh = true;
		forwardSpeedModifier = newSlowdownValue;

		if (_dashCoroutine != null)
		{
			StopCoroutine(_dashCoroutine);
			_dashCoroutine = null;
		}

		inDash = false;

		if (_dashUnlockCoroutine != null)
		{
			StopCoroutine(_dashUnlockCoroutine);
			_dashUnlockCoroutine = null;
		}
		_dashUnlockCoroutine = StartCoroutine(UnlockDash(0.1f));
	}

	public IEnumerator UnlockDash(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		hasDash = true;
		_dashUnlockCoroutine = null;
	}

	public void updateState(EPlayerMovementState newState)
	{
		// Listeners run before currentState changes, so during the event getCurrentState still
		// returns the old state.
		PlayerSwitchStateEvent?.Invoke(newState);

		currentState = newState;
    }

	public void Teleport(Vector3 destination)
	{
		StartCoroutine(TeleportRoutine(destination));
	}

	/// <summary>
	/// Turning emission off for one frame around the move keeps the trail from drawing a line
	/// across the jump.
	/// </summary>
	IEnumerator TeleportRoutine(Vector3 destination)
	{
		trail.emitting = false;
		transform.position = destination;
		yield return null;
		trail.emitting = true;
	}

	#region Jump Dash State

	/// <summary>
	/// Ground takes priority and always jumps at jumpSpeed; in the air the press dashes once if a
	/// dash is available and otherwise does nothing.
	/// </summary>
	private void jumpInput()
	{
		if (isGrounded())
		{
			rb.linearVelocityY = jumpSpeed;
		}
		else if (hasDash)
		{
			hasDash = false;
			if (_dashCoroutine != null)
			{
				StopCoroutine(_dashCoroutine);
				_dashCoroutine = null;
			}
			_dashCoroutine = StartCoroutine(DashCoroutine());
		}
	}

	public IEnumerator DashCoroutine()
	{
		float elapsed = 0f;
		inDash = true;

		// Speed eases from dashSpeed to forwardSpeed, e.g. 15 to 7 over 0.2 s, about 11 at
		// halfway; y velocity is zeroed each frame to keep the dash flat.
		while (elapsed < dashDuration)
		{
			elapsed += Time.deltaTime;
			rb.linearVelocityX = Mathf.Lerp(dashSpeed, forwardSpeed, elapsed / dashDuration);
			rb.linearVelocityY = 0;

			yield return null;
		}

		rb.linearVelocityX = forwardSpeed;
		inDash = false; 
		// Clearing inJumpRefresh ends any jump-pad speed modifier once the dash finishes.
		inJumpRefresh = false;
	}

	#endregion

	#region Player Switch State Functions


	public void PlayerDied()
	{
		if (currentState == EPlayerMovementState.Dead)
			return;

		// Dead is set and announced before the tutorial check, so listeners see a death even in
		// the tutorial; there the old state returns in the same frame, and Update never sees a
		// change.
		EPlayerMovementState stateBeforeDeath = currentState;
		updateState(EPlayerMovementState.Dead);
		if (isTutorial)
        {
			updateState(stateBeforeDeath);
			return;
        }

		if (_dashCoroutine != null)
		{
			StopCoroutine(_dashCoroutine);
		}

		if (_scriptedCoroutine != null)
		{
			StopCoroutine(_scriptedCoroutine);
			_scriptedCoroutine = null;
		}

		trail.time = float.PositiveInfinity;
		trail.enabled = false;
		playerSprite.enabled = false;

		deathParticles.Play();

		// The static body freezes the player in place; each Init sets it back to Dynamic on the
		// next mode switch.
		rb.bodyType = RigidbodyType2D.Static;
		rb.linearVelocity = Vector2.zero;

		deathExplosionSFX.Play();
	}

	public EPlayerMovementState getCurrentState()
	{
		return currentState;
	}
    #endregion

    #region ScriptedState

    /// <summary>
    /// Acts like a player press, but without the UI check or the input event.
    /// </summary>
    public void TriggerScriptedInput()
    {
		flapHeld = !flapHeld;

		if (currentState == EPlayerMovementState.JumpDash)
		{
			jumpInput();
		}
	}

	/// <summary>
	/// Restarting replaces the running timer; preScriptedState is saved only when not already
	/// Scripted, so chained holds return to the mode from before the first one.
	/// </summary>
	public void StartScriptedTimer(float duration, bool disableGravity)
	{
		// Stop previous coroutine if running
		if (_scriptedCoroutine != null)
        {
			StopCoroutine(_scriptedCoroutine);
		}
		_scriptedCoroutine = StartCoroutine(ReturnPlayerControlTimer(duration, disableGravity));
	}

	/// <summary>
	/// Acts only while a timer is running; it returns to preScriptedState unless overrideState asks
	/// for overrideStateType, which defaults to Scripted.
	/// </summary>
	public void StopScriptedTimer(bool overrideState = false, EPlayerMovementState overrideStateType = EPlayerMovementState.Scripted)
	{
		if (_scriptedCoroutine != null)
		{
			StopCoroutine(_scriptedCoroutine);
			_scriptedCoroutine = null;
			updateState(overrideState ? overrideStateType : preScriptedState);
		}
	}

	private IEnumerator ReturnPlayerControlTimer(float duration, bool disableGravity)
	{
		if (currentState != EPlayerMovementState.Scripted)
			preScriptedState = currentState;

		updateState(EPlayerMovementState.Scripted);

		// Gravity 0 holds the height and 3 matches JumpDash; the resumed mode's Init sets its own
		// gravity once Update sees the switch.
		if (disableGravity)
			rb.gravityScale = 0f;
		else
			rb.gravityScale = 3f;

		yield return new WaitForSeconds(duration);

		updateState(preScriptedState);
		_scriptedCoroutine = null;
	}
	#endregion
	
}
