/*
 * Keeps an attacking unit's action in step with the hit moments of its animation or its bullets.
 * Init stores the attacker, its targets or target cells and an action callback. The first matching
 * hit event runs that callback once and switches each target's health to manual damage spawning.
 * Every later matching hit plays the damage animation, the hit effect, the damage spawn and the
 * sound on the targets. As a plain class it relies on its owner to call Update for bullet timers
 * and to call Clear before it can be initialised again.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UseEffectsController
{
    public bool isPrepared { get; private set; }
    public UseEffectsController()
    {
        _finishedTargets = new List<Unit>();
        _bulletTimers = new List<BulletTimer>();
        _targets = new List<Unit>();
        _targetCells = new List<Cell>();
    }
    public void Init(Type type, Unit unit, List<Unit> targets, System.Action useActionFunction, bool xRay = false)
    {
        // The call is ignored while the controller is already prepared or when any required input
        // is missing or empty, so Clear must come first before the controller is reused.
        if (isPrepared || unit == null || targets == null || targets.Count == 0 || useActionFunction == null)
            return;
        _type = type;
        _unit = unit;
        _useActionFunction = useActionFunction;
        _xRay = xRay;
        _targets.AddRange(targets);
        isPrepared = true;
        // Keeps the animators running off-screen while the effect plays, and Clear restores
        // renderer-based culling.
        SetAnimationCulling(false);
    }
    public void Init(Type type, Unit unit, List<Cell> targetCells, System.Action useActionFunction, bool xRay = false)
    {
        if (isPrepared || unit == null || targetCells == null || targetCells.Count == 0 || useActionFunction == null)
            return;
        _type = type;
        _unit = unit;
        _useActionFunction = useActionFunction;
        _xRay = xRay;
        _targetCells.AddRange(targetCells);
        isPrepared = true;
        SetAnimationCulling(false);
    }
    public void Clear()
    {
        // This runs before the targets list is emptied, so the targets' animators get their
        // culling mode back too.
        SetAnimationCulling(true);

        foreach (Unit unit in _targets)
        {
            unit.autoTakeDamage = true;
            if (unit.GetHealth() != null)
                unit.GetHealth().SetDamageManualSpawn(false, _unit.id);
        }
        _targets.Clear();
        _targetCells.Clear();
        _finishedTargets.Clear();
        _useActionFunction = null;
        _xRay = false;
        isPrepared = false;
    }
    public void SetAutoTakeDamageAnim(bool val)
    {
        foreach (Unit unit in _targets)
        {
            unit.autoTakeDamage = val;
        }
    }
    public void Update()
    {
        // Only bullet hits wait on timers, and these count down in scaled time, so slow motion
        // stretches them.
        if (_type != Type.BulletsHit || _bulletTimers.Count == 0)
            return;
        foreach (BulletTimer t in _bulletTimers)
        {
            t.timer -= Time.deltaTime;
            if (t.timer <= 0f)
            {
                // Each expired bullet hits every target, not just the one it was aimed at, and the
                // callback runs only for the first.
                CheckAndUseActionIfNeed();
                foreach (Unit unit in _targets)
                {
                    Hit(unit);
                }
            }
        }
        // Expired timers are removed after the loop because the list cannot change during a
        // foreach.
        _bulletTimers.RemoveAll(obj => obj.timer <= 0f);
    }

    public void OnHitEvent(GameLogic.Events eventId, Unit target = null)
    {
        if (!isPrepared)
            return;
        // Each type reacts only to its own events, and ColliderHit accepts both collider events.
        if (_type == Type.BulletsHit && eventId != GameLogic.Events.HitSpawnBullet)
            return;
        if (_type == Type.Hit && eventId != GameLogic.Events.Hit)
            return;
        if (_type == Type.ColliderHit && eventId != GameLogic.Events.HitCollider && eventId != GameLogic.Events.HitColliderInUnit)
            return;

        // Bullet hits put off the callback until their timer runs out in Update.
        if (_type != Type.BulletsHit)
            CheckAndUseActionIfNeed();

        switch (_type)
        {
            case Type.BulletsHit:
                if (_unit.GetWeapon() != null)
                {
                    Weapon weapon = _unit.GetWeapon();
                    BulletTimer t = new BulletTimer();
                    //第一枚子弹的位置
                    Vector3 spawnPosition = _targets.Count == 0 ? _targetCells[0].transform.position : Utils.GetHitPointPosition(_unit, _targets[0]);
                    // The value the weapon returns becomes the delay before this bullet's hit is
                    // applied.
                    t.timer = weapon.SpawnBullet(spawnPosition, false);
                    if (_targets.Count != 0)
                        t.target = _targets[0];
                    _bulletTimers.Add(t);
                }
                break;
            case Type.Hit:
                foreach (Unit unit in _targets)
                {
                    Hit(unit);
                }
                break;
            case Type.ColliderHit:
                // Only the unit the collider reported is hit, and only when it is one of the
                // targets.
                if (target != null && _targets.Contains(target))
                    Hit(target);
                break;
        }
    }
    private void Hit(Unit target)
    {
        if (target == null || _finishedTargets.Contains(target))
            return;
        // A target whose health has nothing left in its damage queue is marked finished and leaves
        // manual spawning, and later hits skip it.
        if (target.GetHealth() != null && target.GetHealth().GetDamageQueueCount() == 0)
        {
            _finishedTargets.Add(target);
            target.GetHealth().SetDamageManualSpawn(false, _unit.id);
            return;
        }

        PlayTakeDamageAnim(target);
        PlayOnHitEffect(target);
        SpawnDamage(target);
        PlayHitSound(target);
    }
    private void PlayTakeDamageAnim(Unit unit)
    {
        if (unit == null || unit.GetAnimation() == null)
            return;
        Weapon weapon = _unit.GetWeapon();
        UnitAnimation anim = unit.GetAnimation();
        if (weapon != null)
            anim.SetDamageWeapon(weapon);
        // Death is judged from the health at the moment of the hit.
        bool death = unit.GetHealth() != null && unit.GetHealth().health <= 0;
        anim.SetXRay(_xRay);
        anim.TakeDamage();
        if (death)
            anim.Death();
        SingletonOneScene<GameLogic>.Instance().SendEvent(GameLogic.Events.TakeDamage, unit);
    }
    private void PlayOnHitEffect(Unit target)
    {
        if (target == null || target.GetAnimation() == null)
            return;
        if (_unit == null || _unit.GetWeapon() == null || _unit.GetWeapon().onHitEffectsInAnimation)
            return;
        target.GetAnimation().OnHitEffect();
    }
    private void SpawnDamage(Unit unit)
    {
        // No damage is spawned during X-ray.
        if (unit == null || unit.GetHealth() == null || _xRay)
            return;
        unit.GetHealth().ManualDamageSpawn(_unit.id);
    }
    private void PlayHitSound(Unit target)
    {
        if (target == null)
            return;
        if (_unit == null || _unit.GetWeapon() == null || _unit.GetWeapon().GetWeaponFx() == null)
            return;
        _unit.GetWeapon().GetWeaponFx().PlayHitSound(target);
    }
    private void CheckAndUseActionIfNeed()
    {
        if (_useActionFunction == null)
            return;
        // Automatic take-damage is off while the callback runs and back on afterwards, and
        // clearing the callback makes it run only once.
        SetAutoTakeDamageAnim(false);
        _useActionFunction();
        _useActionFunction = null;
        foreach (Unit unit in _targets)
        {
            if (unit.GetHealth() != null)
                unit.GetHealth().SetDamageManualSpawn(true, _unit.id);
        }
        SetAutoTakeDamageAnim(true);
    }
    private void SetAnimationCulling(bool cull)
    {
        AnimatorCullingMode mode = cull ? AnimatorCullingMode.BasedOnRenderers : AnimatorCullingMode.AlwaysAnimate;
        if (_unit != null && _unit.GetAnimation() != null && _unit.GetAnimation().GetAnimator() != null)
        {
            _unit.GetAnimation().GetAnimator().cullingMode = mode;
        }
        foreach (Unit unit in _targets)
        {
            if (unit != null && unit.GetAnimation() != null && unit.GetAnimation().GetAnimator() != null)
            {
                unit.GetAnimation().GetAnimator().cullingMode = mode;
            }
        }
    }

    public enum Type
    {
        BulletsHit,
        Hit,
        ColliderHit
    }
    private class BulletTimer
    {
        public float timer;
        public Unit target;
    }

    private Type _type;
    private Unit _unit;
    private List<Cell> _targetCells;
    private List<Unit> _targets;
    private List<Unit> _finishedTargets;
    private bool _xRay;
    private System.Action _useActionFunction;
    private List<BulletTimer> _bulletTimers;
}
