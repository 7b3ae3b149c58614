/*
 * Holds a unit's animation settings and attach points, and gives most animation requests a
 * default: the virtual actions do nothing and the queries return false or null, so callers can use
 * any instance. SetListener stores the listener and, when that listener is a Unit, also the unit.
 * Death sends that unit with the GameLogic Death event, and a positive disappearDelay then
 * schedules the listener's OnStartDisappear.
 */
using UnityEngine;

/// <summary>
/// Base of a unit's animation driver (UnitMecanimAnimation overrides it): the points, speeds and
/// weapons it animates with; without an animator every request is a no-op.
/// </summary>
public class UnitAnimation : MonoBehaviour
{
	public enum TurnType { None, Left, Right, Back }

	public enum UnitType { Marine, Terminator, ChaosDreadnought }

	public interface IListener
	{
		void OnStartDisappear();
		void OnStartXRay();
	}

	public UnitType unitType;
	public GameObject mesh;
	public Transform hitPoint;
	public Transform chestPoint;
	public GameObject onHitEffect;
	public float moveSpeed = 3f;
	public float jumpTime = 1f;
	public float rotateTime = 0.5f;
	public float disappearDelay;
	public bool randomizeAnimationOnStart = true;

	protected IListener _listener;
	protected Unit _unit;
	protected Weapon _weapon;
	protected Weapon _damageWeapon;
	protected Vector3 _damagerPosition;
	protected bool _isXRay;

	protected virtual void Awake()
	{
	}

	/// <summary>
	/// Fills in missing attach points. hitPoint falls back to this transform and chestPoint falls
	/// back to hitPoint, so an object with neither set uses its own transform for both.
	/// </summary>
	protected void Prepare()
	{
		if (hitPoint == null)
			hitPoint = transform;
		if (chestPoint == null)
			chestPoint = hitPoint;
	}

	public void SetListener(IListener listener)
	{
		_listener = listener;
		if (listener is Unit)
			_unit = (Unit)listener;
	}

	public void GetTurnTypeAndTime(Quaternion from, Quaternion to, out TurnType type, out float time)
	{
		// Wraps the yaw change into -180..180, because C# % keeps the sign. Turning from 350 to 10
		// gives (-340 % 360 + 540) % 360 - 180 = 20, a right turn rather than 340 to the left.
		float angle = ((to.eulerAngles.y - from.eulerAngles.y) % 360f + 540f) % 360f - 180f;
		if (Mathf.Abs(angle) > 135f)
			type = TurnType.Back;
		else
			type = angle > 0 ? TurnType.Right : TurnType.Left;
		// Scales rotateTime by quarter turns, with a floor of 0.2. With rotateTime 0.5, a
		// 180-degree turn takes 1 s, and a 5-degree turn takes 0.1 s instead of about 0.03 s.
		time = rotateTime * Mathf.Max(Mathf.Abs(angle) / 90f, 0.2f);
	}

	public virtual void Death()
	{
		// _unit is null here unless SetListener was given a Unit.
		SingletonOneScene<GameLogic>.Instance().SendEvent(GameLogic.Events.Death, _unit);
		// Invoke finds Disappear by name, so renaming that method stops the delayed call.
		if (disappearDelay > 0f)
			Invoke("Disappear", disappearDelay);
	}

	private void Disappear()
	{
		if (_listener != null)
			_listener.OnStartDisappear();
	}

	public virtual void SetXRay(bool val)
	{
		_isXRay = val;
	}

	public void OnHitEffect()
	{
		// Without hitPoint set, the effect appears at this object's position. The copy is not
		// parented to the unit.
		if (onHitEffect != null)
			Instantiate(onHitEffect, hitPoint != null ? hitPoint.position : transform.position, Quaternion.identity);
	}

	public virtual void SetWeapon(Weapon weapon) { _weapon = weapon; }
	public virtual void SetDamageWeapon(Weapon weapon) { _damageWeapon = weapon; }
	public virtual void SetDamageSide(Unit damager) { }
	public virtual void SetHealthPercent(float healthPercent) { }
	public virtual Animator GetAnimator() { return null; }
	public virtual AnimatorEvents GetEvents() { return null; }
	public virtual void Walk(bool val) { }
	public virtual bool IsWalk() { return false; }
	public virtual void Jump() { }
	public virtual bool IsJump() { return false; }
	public virtual void Turn(TurnType turn) { }
	public virtual void EndTurn() { }
	public virtual void Attack() { }
	public virtual bool IsAttack() { return false; }
	public virtual void SetAttackAngle(float angle) { }
	public virtual void TakeDamage() { }
	public virtual bool IsTakeDamage() { return false; }
	public virtual bool IsDeath() { return false; }
	public virtual bool IsAfterDeath() { return false; }
	public virtual void Spawn() { }
	public virtual bool IsSpawn() { return false; }
	public virtual void Reset() { }
	protected virtual bool HasAnimationController() { return false; }
	protected virtual int GetDamageSide() { return 0; }
}
