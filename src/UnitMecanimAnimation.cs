/*
 * Drives a unit's Mecanim Animator through the UnitAnimation interface. Awake finds the Animator
 * on the mesh and hashes every parameter and state name once. The public actions mostly set bool
 * parameters to true, and Update and LateUpdate clear each bool once the Animator reports a state
 * whose tag matches, so the bools act as one-shot requests. An Is* query counts a state as active
 * if the current or transitioning-to state carries its tag, or, outside Update and LateUpdate, if
 * its request bool is still pending.
 */
using UnityEngine;

public class UnitMecanimAnimation : UnitAnimation
{
	/// <summary>
	/// Seconds between refreshes of the Random parameter in Update.
	/// </summary>
	private const float RND_UPDATE_TIME = 1;
	
	public AnimatorEvents eventsPrefab;
	
	private Animator _animationController = null;
	
	private int _paramWalk;
	private int _paramAttack;
	private int _paramTakeDamage;
	private int _paramDeath;
	private int _paramWeaponType;
	private int _paramDamageWeaponType;
	
	private int _paramTurnRight;
	private int _paramTurnLeft;
	private int _paramTurnBack;
	
	private int _paramJump;
	private int _paramDamageSide;
	private int _paramRandom;
	
	private int _paramAim; 
	private int _paramAimSwitch;
	
	private int _paramRevive;
	
	private int _paramSpawn;
	private int _paramHealth;
	
	private int _paramXray;
	private int _paramIdle;
	private int _paramIdleType;
	private int _paramDamageType;
	
	/// <summary>
	/// These are compared against state tag hashes, not state names; the walk state is matched by
	/// the tag "Run".
	/// </summary>
	private int _stateAttack;
	private int _stateTakeDamage;
	private int _stateDeath;
	private int _stateAfterDeath;
	private int _stateWalk;
	private int _stateJump;
	private int _stateIdle;
	private int _stateSpawn;
	private int _stateXRay;
	
	private float _timer;

	/// <summary>
	/// Set only while Update and LateUpdate run, so their Is* checks see real Animator states
	/// rather than the pending request bools they are about to clear.
	/// </summary>
	private bool _internalCheckStates = false;
	
	public bool useParams = true;
	
	public bool isSupportTakeDamageAnim = true;
	
	/// <summary>
	/// Once an attack has been seen while AimSwitch is set, this keeps Update measuring the
	/// attack's progress until the next Attack call resets it.
	/// </summary>
	private bool _needCheckAimSwitch = false;
	
	protected override void Awake()
	{
		base.Awake();
		
		if (mesh != null)
		{
			_animationController = mesh.GetComponent<Animator>();
		}
		
		_paramWalk = Animator.StringToHash("Walk");
		_paramAttack = Animator.StringToHash("Attack");
		_paramTakeDamage = Animator.StringToHash("TakeDamage");
		_paramDeath = Animator.StringToHash("Death");
		_paramWeaponType = Animator.StringToHash("WeaponType");
		_paramDamageWeaponType = Animator.StringToHash("FoeWeaponType");
		
		_paramTurnRight = Animator.StringToHash("TurnRight");
		_paramTurnLeft = Animator.StringToHash("TurnLeft");
		_paramTurnBack = Animator.StringToHash("TurnBack");
		
		_paramJump = Animator.StringToHash("Jump");
		_paramDamageSide = Animator.StringToHash("DamageSide");
		_paramRandom = Animator.StringToHash("Random");
		
		_paramAim = Animator.StringToHash("Aim");
		_paramAimSwitch = Animator.StringToHash("AimSwitch");
		
		_paramRevive = Animator.StringToHash("Revive");
		
		_paramSpawn = Animator.StringToHash("Spawn");
		_paramHealth = Animator.StringToHash("Health");
		
		_paramXray = Animator.StringToHash("Xray");
		_paramIdle = Animator.StringToHash("Idle");
		
		_paramIdleType = Animator.StringToHash("IdleType");
		_paramDamageType = Animator.StringToHash("DamageType");
		
		_stateAttack = Animator.StringToHash("Attack");
		_stateTakeDamage = Animator.StringToHash("TakeDamage");
		_stateDeath = Animator.StringToHash("Death");
		_stateAfterDeath = Animator.StringToHash("AfterDeath");
		_stateWalk = Animator.StringToHash("Run");
		_stateJump = Animator.StringToHash("Jump");
		_stateIdle = Animator.StringToHash("Idle");
		_stateSpawn = Animator.StringToHash("Spawn");
		_stateXRay = Animator.StringToHash("XRay");
		
		// Parameters get defaults only when useParams is set; UnitType is written once here from
		// the base class value.
		if (HasAnimationController() && useParams)
		{
			ResetBoolParams();

			_animationController.SetInteger(_paramWeaponType, 0);
			_animationController.SetInteger(_paramDamageWeaponType, 0);
			_animationController.SetBool(_paramTurnRight, false);
			_animationController.SetBool(_paramTurnLeft, false);
			_animationController.SetBool(_paramTurnBack, false);

			_animationController.SetInteger(Animator.StringToHash("UnitType"), (int)unitType);
		}

		// Starting at a random point in the interval spreads different units' Random refreshes
		// over different frames.
		_timer = Random.Range(0, RND_UPDATE_TIME);
		
		Prepare();
	}
	
	private void Start()
	{
		if (HasAnimationController() && eventsPrefab != null)
		{
			// Replaces the prefab reference with a new instance bound to this Animator and
			// parented under the unit, so GetEvents returns the instance.
			eventsPrefab = (AnimatorEvents)Instantiate(eventsPrefab); 
			eventsPrefab.SetAnimator(_animationController);
			eventsPrefab.SetTarget(transform);
			eventsPrefab.transform.parent = transform;
		}
		
		// Skipped while a spawn request is pending, so that no Idle request interrupts the spawn
		// animation.
		if (!_animationController.GetBool(_paramSpawn))
		{
			SetWeaponMecanim(_weapon, true);
		}
		
		if (HasAnimationController() && randomizeAnimationOnStart)
		{
			// Play takes normalized time. A pending spawn starts within the first 0.2 of its
			// state's length; other units start at a random offset of up to 10 lengths.
			float startTime = Random.Range(0f, 10f);
			
			if (_animationController.GetBool(_paramSpawn))
			{
				startTime = Random.Range(0.01f, 0.2f);
			}
			
			_animationController.Play(_animationController.GetCurrentAnimatorStateInfo(0).nameHash, 0, startTime);
		}
	}
	
	private void OnEnable()
	{
		if (!_animationController.GetBool(_paramSpawn))
		{
			SetWeaponMecanim(_weapon, true);
		}
	}
	
	public override void SetWeapon(Weapon weapon)
	{
		if (!HasAnimationController())
		{
			return;
		}
		
		SetWeaponMecanim(weapon, true);
	}
	
	public override void SetDamageWeapon(Weapon weapon)
	{
		if (!HasAnimationController())
		{
			return;
		}
		
		// Stored even when weapon is null. A null weapon sets DamageType to 1 and leaves
		// FoeWeaponType at its previous value.
		_damageWeapon = weapon;
		
		if (weapon != null)
		{
			_animationController.SetInteger(_paramDamageWeaponType, (int)weapon.animationType);
			_animationController.SetInteger(_paramDamageType, (int)weapon.animationDamageType);
		}
		else
		{
			_animationController.SetInteger(_paramDamageType, 1);
		}
	}
	
	public override void SetDamageSide(Unit damager)
	{
		if (!HasAnimationController() || damager == null || _unit == null)
		{
			return;
		}
		
		int side = Utils.GetDamageSide(damager, _unit);
		
		_animationController.SetInteger(_paramDamageSide, side);
		_damagerPosition = damager.GetTransform().position;
	}
	
	public override void SetHealthPercent(float healthPercent)
	{
		if (!HasAnimationController())
		{
			return;
		}
		
		_animationController.SetFloat(_paramHealth, healthPercent);
	}
	
	public void SetUnit(Unit unit)
	{
		_unit = unit;
	}
	
	public override Animator GetAnimator()
	{
		return _animationController;
	}
	
	public override AnimatorEvents GetEvents()
	{
		return eventsPrefab;
	}
	
	public override void Walk(bool val)
	{
		if (!HasAnimationController())
		{
			return;
		}
		
		// Stopping also requests Idle. Update clears Walk as soon as a Run-tagged state is
		// reached, and clears Idle once a transition into an Idle-tagged state begins.
		_animationController.SetBool(_paramWalk, val);
		if (!val)
		{
			_animationController.SetBool(_paramIdle, true);
		}
	}
	
	public override bool IsWalk()
	{
		return IsCurrentState(_stateWalk) || (!_internalCheckStates && GetBoolParam(_paramWalk));
	}
	
	public override void Jump()
	{
		PlayBooledAnim(_paramJump);
	}
	
	public override bool IsJump()
	{
		// Layer 1 is checked too; IsCurrentState returns false for a layer the controller does not
		// have.
		return IsCurrentState(_stateJump, 0) 
			|| IsCurrentState(_stateJump, 1) 
			|| (!_internalCheckStates && GetBoolParam(_paramJump));
	}
	
	public override void Turn(TurnType turn)
	{
		if (!HasAnimationController() || turn == TurnType.None)
		{
			return;
		}
		
		// Any turn that is not None, Right or Back sets TurnLeft.
		int turnParam = _paramTurnLeft;
		
		if (turn == TurnType.Right)
		{
			turnParam = _paramTurnRight;
		}
		else if (turn == TurnType.Back)
		{
			turnParam = _paramTurnBack;
		}
		
		_animationController.SetBool(turnParam, true);
	}
	
	public override void EndTurn()
	{
		_animationController.SetBool(_paramTurnBack, false);
		_animationController.SetBool(_paramTurnLeft, false);
		_animationController.SetBool(_paramTurnRight, false);
	}
	
	public override void Attack()
	{
		// Resetting the flag makes Update wait for the new attack state before it starts timing
		// AimSwitch.
		_needCheckAimSwitch = false;
		PlayBooledAnim(_paramAttack);
		PlayBooledAnim(_paramAimSwitch);
		if (_weapon != null) {
			// A UnitAnimation on the weapon's object is told to attack as well, so the weapon
			// animates together with the unit.
			UnitAnimation ua = _weapon.GetComponent<UnitAnimation>();
			if (ua != null) {
				ua.Attack();
			}	
		}
	}
	
	public override bool IsAttack()
	{
		return IsCurrentState(_stateAttack, 0) || IsCurrentState(_stateAttack, 1) || (!_internalCheckStates && GetBoolParam(_paramAttack));
	}
	
	public override void SetAttackAngle(float angle)
	{
		if (!HasAnimationController())
		{
			return;
		}
		float nextAngle = Utils.NormalizeAttackAngleForAnimation(angle);
		
		_animationController.SetFloat(_paramAim, nextAngle);
	}
	
	public override void TakeDamage()
	{
		// Hit reactions never interrupt an attack, a running hit or xray reaction, or death. They
		// are dropped entirely when isSupportTakeDamageAnim is false.
		if (IsAttack())
		{
			return;
		}
		
		if (IsTakeDamage() || IsDeath())
		{
			return;
		}
		
		if (!isSupportTakeDamageAnim)
		{
			return;
		}
		
		PlayBooledAnim(_paramTakeDamage);
	}
	
	public override bool IsTakeDamage()
	{
		// An XRay-tagged state on layer 0 also counts as taking damage.
		return IsCurrentState(_stateTakeDamage, 0) 
			|| IsCurrentState(_stateXRay, 0)
			|| IsCurrentState(_stateTakeDamage, 1) 
			|| (!_internalCheckStates && GetBoolParam(_paramTakeDamage));
	}
	
	public override void Death()
	{
		if (HasAnimationController())
		{
			_animationController.SetBool(_paramDeath, true);
		}

		base.Death();
	}
	
	public override bool IsDeath()
	{
		// Death and after-death are checked on layer 0 only.
		return IsCurrentState(_stateDeath, 0);
	}
	
	public override bool IsAfterDeath()
	{
		return IsCurrentState(_stateAfterDeath, 0);
	}
	
	public override void Spawn()
	{
		if (!HasAnimationController())
		{
			return;
		}
		
		// Passing false keeps the weapon setup from requesting Idle; Idle is then cleared so that
		// only Spawn is pending.
		SetWeaponMecanim(_weapon, false);
		_animationController.SetBool(_paramIdle, false);
		PlayBooledAnim(_paramSpawn);
	}
	
	public override bool IsSpawn()
	{
		return IsCurrentState(_stateSpawn, 0) || (!_internalCheckStates && GetBoolParam(_paramSpawn));
	}
	
	public override void SetXRay(bool val)
	{
		base.SetXRay(val);
		
		if (HasAnimationController())
		{
			_animationController.SetBool(_paramXray, val);
		}
	}
	
	public override void Reset()
	{
		// Clears every request bool, then asks for a revive into idle; Update clears Revive once
		// an Idle-tagged state on layer 0 is current or next.
		ResetBoolParams();
		_animationController.SetBool(_paramRevive, true);
		_animationController.SetBool(_paramIdle, true);
	}
	
	private void ResetBoolParams()
	{
		if (!HasAnimationController())
		{
			return;
		}
		
		_animationController.SetBool(_paramWalk, false);
		_animationController.SetBool(_paramAttack, false);
		_animationController.SetBool(_paramTakeDamage, false);
		_animationController.SetBool(_paramDeath, false);
		_animationController.SetBool(_paramJump, false);
		_animationController.SetBool(_paramRevive, false);
		_animationController.SetBool(_paramSpawn, false);
		_animationController.SetBool(_paramXray, false);
		_animationController.SetBool(_paramIdle, false);
		_animationController.SetBool(_paramAimSwitch, false);
	}

	private void PlayBooledAnim(int id)
	{
		if (!HasAnimationController())
		{
			return;
		}
		
		_animationController.SetBool(id, true);
	}
	
	private bool IsCurrentState(int id, int layer = 0)
	{
		// A layer index at or beyond layerCount is treated as not in the state instead of being
		// queried.
		if (!HasAnimationController() || layer >= _animationController.layerCount)
		{
			return false;
		}
		
		AnimatorStateInfo info = _animationController.GetCurrentAnimatorStateInfo(layer);
		AnimatorStateInfo nextInfo = _animationController.GetNextAnimatorStateInfo(layer);
		
		// Because the next state also matches, a state counts as entered as soon as the transition
		// toward it starts.
		return info.tagHash == id || nextInfo.tagHash == id;
	}
	
	private bool IsNextState(int id, int layer = 0)
	{
		if (!HasAnimationController())
		{
			return false;
		}
		
		AnimatorStateInfo nextInfo = _animationController.GetNextAnimatorStateInfo(layer);
		
		return nextInfo.tagHash == id;
	}
	
	protected override bool HasAnimationController()
	{
		// Logs on every call while the Animator is missing, including each frame from Update.
		if (_animationController == null)
		{
			Debug.LogError("Can't find animationController: " + gameObject.name);
		}
		
		return _animationController != null;
	}
	
	protected override int GetDamageSide()
	{
		// Reads back the side stored by SetDamageSide, or returns 0 without an Animator.
		return HasAnimationController() ? _animationController.GetInteger(_paramDamageSide) : 0;
	}

	private void Update()
	{
		if (!useParams)
		{
			return;
		}
		
		if (HasAnimationController())
		{
			_internalCheckStates = true;

			// AimSwitch stays true until the attack passes 90% of its normalized time. Timing
			// starts once an attack is seen and continues through _needCheckAimSwitch. If the
			// current layer-0 state is not attack-tagged, the next state's time is used; if
			// neither is, the attack counts as finished. For example, 0.95 clears it and 0.5 keeps
			// it.
			if (_animationController.GetBool(_paramAimSwitch))
			{
				bool val = true;
				if (IsAttack() || _needCheckAimSwitch)
				{
					AnimatorStateInfo info = _animationController.GetCurrentAnimatorStateInfo(0);
					AnimatorStateInfo nextInfo = _animationController.GetNextAnimatorStateInfo(0);
					
					float time = info.normalizedTime;
					if (info.tagHash != _stateAttack) {
						if (nextInfo.tagHash == _stateAttack) {
							time = nextInfo.normalizedTime;
						} else {
							time = 1;
						}
					}
					val = (time <= 0.9f);
					_needCheckAimSwitch = true;
				}
			
				_animationController.SetBool(_paramAimSwitch, val);
			}
			
			// Each request bool below is cleared once its matching state is current or being
			// transitioned to, so it behaves like a trigger.
			if (_animationController.GetBool(_paramAttack) && IsAttack())
			{
				_animationController.SetBool(_paramAttack, false);
			}

			if (_animationController.GetBool(_paramTakeDamage) && IsTakeDamage())
			{
				ResetTakeDamage();
			}
			
			if (_animationController.GetBool(_paramRevive) && IsIdle())
			{
				_animationController.SetBool(_paramRevive, false);
			}
			
			// Idle is cleared when a transition into the Idle-tagged state starts, not when that
			// state becomes current.
			if (_animationController.GetBool(_paramIdle) && IsNextState(_stateIdle, 0)) {
				_animationController.SetBool(_paramIdle, false);
			}
			
			if (_animationController.GetBool(_paramSpawn) && IsSpawn())
			{
				_animationController.SetBool(_paramSpawn, false);
			}
			
			if (_animationController.GetBool(_paramWalk) && IsWalk())
			{
				_animationController.SetBool(_paramWalk, false);
			}
			
			_timer += Time.deltaTime;
			if (_timer > RND_UPDATE_TIME)
			{
				_timer = 0;
				// The integer Random.Range excludes its upper bound, so the value is 0 to 99.
				_animationController.SetInteger(_paramRandom, Random.Range(0, 100));
			}
			
			_internalCheckStates = false;
		}
	}
	
	private bool IsIdle()
	{
		return IsCurrentState(_stateIdle, 0);
	}
	
	private void ResetTakeDamage()
	{
		// When an xray request is consumed together with a hit, the listener is notified before
		// both bools are cleared.
		if (_animationController.GetBool(_paramXray) && _listener != null)
		{
			_listener.OnStartXRay();
		}
		
		_animationController.SetBool(_paramTakeDamage, false);
		_animationController.SetBool(_paramXray, false);
	}
	
	private void SetWeaponMecanim(Weapon weapon, bool resetIdleAnim)
	{
		if (!useParams)
		{
			return;
		}
		
		// Previous values are read before anything is written, so the idle type changes only when
		// it differs.
		int prevAnimationType = _animationController.GetInteger(_paramIdleType);
		int prevWeaponAnimationType = _animationController.GetInteger(_paramWeaponType);
		
		int animationType = 0;
		
		_weapon = weapon;
		if (weapon != null)
		{
			_animationController.SetInteger(_paramWeaponType, (int)weapon.animationType);
			animationType = (int)weapon.animationStandType;
		}
		else
		{
			_animationController.SetInteger(_paramWeaponType, 0);
		}
		
		bool changedIdleTypeFromBolter = false;
		// Terminator units also change idle type when switching to a Bolter weapon while idle
		// type is not 2, or when leaving weapon type 1.
		if (unitType == UnitType.Terminator && animationType != 0 && weapon != null)
		{
			bool nextWeaponIsBatem = weapon.animationType == Weapon.AnimationType.Bolter;
			
			changedIdleTypeFromBolter = (nextWeaponIsBatem && prevAnimationType != 2) || (prevWeaponAnimationType == 1 && !nextWeaponIsBatem);
		}
		
		// A stand type of 0 never overwrites IdleType, so a null weapon keeps the previous idle
		// pose. Going from IdleType 1 to a weapon with stand type 2 writes 2 and, if resetIdleAnim
		// is set and the unit is not dead or after death, requests Idle.
		if ((prevAnimationType != animationType && animationType != 0) || changedIdleTypeFromBolter)
		{
			_animationController.SetInteger(_paramIdleType, animationType);
			
			if (resetIdleAnim && !IsDeath() && !IsAfterDeath())
			{
				PlayBooledAnim(_paramIdle);
			}
		}
	}
	
	private bool GetBoolParam(int paramName)
	{
		// Returns false without an Animator.
		return HasAnimationController() && _animationController.GetBool(paramName);
	}
	
	private void LateUpdate()
	{
		if (!useParams)
		{
			return;
		}
		
		if (HasAnimationController())
		{
			_internalCheckStates = true;
			// Repeats the hit-request clearing after animation evaluation, but not while Death is
			// set; Jump is cleared only here.
			if (_animationController.GetBool(_paramTakeDamage) && !_animationController.GetBool(_paramDeath) && IsTakeDamage())
			{
				ResetTakeDamage();
			}
			
			if (_animationController.GetBool(_paramJump) && IsJump())
			{
				_animationController.SetBool(_paramJump, false);
			}
			
			_internalCheckStates = false;
		}
	}
}
