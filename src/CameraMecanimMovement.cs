/*
 * Plays an Animator-driven camera track. Prepare writes Animator parameters from a list of units
 * or from explicit positions. Play then puts the root on the first position, records the camera's
 * current parent and sets the Start or StartTrack flag. While the track runs, LateUpdate reads the
 * layer 0 state tags. On leaving Idle it parents the camera to rootBone, or first blends it there
 * through SmoothMovement while the animator is paused, with Update finishing the blend. On Enemy
 * or Death it moves the root to the second position. On reaching Idle, Stop restores the camera's
 * parent and clears the flags. Play does nothing unless Prepare ran since the last Play.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CameraMecanimMovement : MonoBehaviour
{
    /// <summary>
    /// Exclusive upper bound of the value Play writes to the "Random" parameter, so the value lies
    /// in 0..99.
    /// </summary>
    public const int RND_TRACKS = 100;
    public const float RND_UPDATE_TIME = 0.3f;

	public Transform root;

	/// <summary>
	/// Bone the camera is parented to with a zero local pose in AttachCamera; it is also the target
	/// pose of the blend.
	/// </summary>
	public Transform rootBone;

	/// <summary>
	/// Awake replaces this with a fresh instance, bound to the animator and to this transform and
	/// parented under it.
	/// </summary>
	public AnimatorEvents eventsPrefab;

	public GameObject animatedObject;

	/// <summary>
	/// Seconds the camera takes to blend from its current pose onto rootBone when _blendToTrack is
	/// set.
	/// </summary>
	public float blendToTrackDuration = 1.5f;

	/// <summary>
	/// Root anchors: index 0 is the first unit or position, index 1 the one the root moves to on
	/// Enemy or Death states.
	/// </summary>
	private Transform[] _positions;

	private List<Unit> _units = new List<Unit>();

	/// <summary>
	/// True while no track is playing. It starts true, so Update and LateUpdate do nothing until
	/// Play.
	/// </summary>
	private bool _isEnd = true;

	private Animator _animator;

    private int _paramRandom;
    private int _paramWeaponType;
    private int _paramCameraType;
    private int _paramStart;
    private int _paramFoeDead;
	private int _paramQte;
    private int _paramTrackId;
    private int _paramStartTrack;
    private int _paramUnitType;
    private int _paramEnemyUnitType;
    private int _paramOneEnemy;
    private int _paramXray;
    private int _paramDamageSide;

    private int _tagIdle;
    private int _tagCondition;
    private int _tagEnemy;
    private int _tagDeath;

    /// <summary>
    /// _isPrepared is set by Prepare and consumed by Play. _isPreparedWithTrackId chooses
    /// StartTrack over Start. _moveStarted keeps the camera from being attached more than once per
    /// play.
    /// </summary>
    private bool _isPrepared;
    private bool _isPreparedWithTrackId;
    private bool _moveStarted;

    private Camera _camera;

    /// <summary>
    /// Parent the camera had when Play ran. Stop puts the camera back under it, and LateUpdate
    /// treats "still under this parent" as "not yet attached".
    /// </summary>
    private Transform _cameraParent;

    /// <summary>
    /// Degrees to tilt the root about its own right axis, applied only when rooting on index 0;
    /// Stop resets it to 0.
    /// </summary>
    private float _rotationAngle;

    private bool _blendToTrack;

    private SmoothMovement _toTrackMovement = new SmoothMovement();

    /// <summary>
    /// Keeps OnSetRootOnEnemy from running every frame while an Enemy or Death state lasts; Stop
    /// clears it.
    /// </summary>
    private bool _rootOnEnemy;

    private float _rndUpdateTimer = RND_UPDATE_TIME;

    /// <summary>
    /// If a required reference is missing, the component disables itself, and the enabled checks
    /// then turn Prepare and the setters into no-ops. The names are hashed once so that per-frame
    /// parameter and tag work uses ints.
    /// </summary>
    private void Awake()
	{
		if (root == null || rootBone == null ||
            animatedObject == null)
		{
			Debug.LogError("Some parameters is null");
			enabled = false;
			return;
		}

		_animator = animatedObject.GetComponent<Animator>();
		if (_animator == null)
		{
			Debug.LogError("Animated object miss Animator");
			enabled = false;
			return;
		}

		if (eventsPrefab != null)
		{
			eventsPrefab = Instantiate(eventsPrefab) as AnimatorEvents;
			eventsPrefab.SetAnimator(_animator);
			eventsPrefab.SetTarget(transform);
			eventsPrefab.transform.parent = transform;
		}

        _paramRandom = Animator.StringToHash("Random"); 
        _paramWeaponType = Animator.StringToHash("WeaponType"); 
        _paramCameraType = Animator.StringToHash("CameraType"); 
        _paramStart = Animator.StringToHash("Start");
        _paramFoeDead = Animator.StringToHash("FoeDead");
        _paramQte = Animator.StringToHash("QTE");
        _paramTrackId = Animator.StringToHash("TrackId"); 
        _paramStartTrack = Animator.StringToHash("StartTrack");
        _paramUnitType = Animator.StringToHash("UnitType");
        _paramEnemyUnitType = Animator.StringToHash("EnemyUnitType");
        _paramOneEnemy = Animator.StringToHash("OneEnemy");
        _paramXray = Animator.StringToHash("Xray");
        _paramDamageSide = Animator.StringToHash("DamageSide");

        _tagIdle = Animator.StringToHash("Idle");
        _tagCondition = Animator.StringToHash("Condition");
        _tagEnemy = Animator.StringToHash("Enemy");
        _tagDeath = Animator.StringToHash("Death");
	}

/// <summary>
/// Only advances the blend. When SmoothMovement.Update returns false, the camera is parented to
/// rootBone and the animator, paused when the blend began, resumes at normal speed.
/// </summary>
private void Update()
    {
        if (_isEnd)
        {
            return;
        }

        if (_blendToTrack && _toTrackMovement.IsMove())
        {
            if (!_toTrackMovement.Update())
            {
                AttachCamera();
                _animator.speed = 1f;
                _blendToTrack = false;
            }
        }
    }

private void LateUpdate()
    {
        if (!_isEnd)
        {
            AnimatorStateInfo currentAni = _animator.GetCurrentAnimatorStateInfo(0);
            AnimatorStateInfo nextAni = _animator.GetNextAnimatorStateInfo(0);

            // Ends the play as soon as a transition into an Idle-tagged state begins, without
            // waiting for it to finish.
            if (currentAni.tagHash != _tagIdle && nextAni.tagHash == _tagIdle)
            {
                Stop();
            }

            // Also ends when the current state is Idle and no transition is under way.
            if (currentAni.tagHash == _tagIdle && !_animator.IsInTransition(0))
            {
                Stop();
            }

            // Either check above may have called Stop. Returning here keeps the camera from being
            // reattached after its parent was restored.
            if (_isEnd) return;

            // True when a playing state (neither Idle nor Condition) is current and the camera
            // still hangs under its original parent, meaning it is due to be attached.
            bool attached = currentAni.tagHash != _tagIdle && 
                    currentAni.tagHash != _tagCondition &&
                    _camera.transform.parent == _cameraParent;
            if (attached && !_moveStarted)
            {
                if (!_blendToTrack)
                {
                    AttachCamera();
                }
                else
                {
                    // Freezes the track while the camera travels to rootBone, so the bone does not
                    // move away from the blend target; Update sets the speed back to 1.
                    _animator.speed = 0f;
                    _toTrackMovement.Prepare(_camera.transform, 
                                            rootBone.position, rootBone.rotation, 
                                            blendToTrackDuration, false, true);
                }
                _moveStarted = true;
            }

            if (currentAni.tagHash == _tagEnemy && !_rootOnEnemy)  
            {
                OnSetRootOnEnemy();
            }

            if (currentAni.tagHash == _tagDeath && !_rootOnEnemy)
            {
                OnSetRootOnEnemy();

                // The unit list is refilled only by the Unit overload of Prepare, so the count
                // check covers plays with fewer than two units.
                if (_units.Count > 1 && _units[1].GetHealth() != null)
                {
                    _units[1].GetHealth().SetDamageVisible(false);
                }
            }
        }
    }

/// <summary>
/// Unit 0's weapon picks WeaponType and CameraType, with None when it has no weapon. Unit 1 is
/// optional and supplies EnemyUnitType. Returns without change when disabled or when the array is
/// null or empty.
/// </summary>
public void Prepare(Unit[] units, bool foeDead = false, bool qte = false)
    {
        if (!enabled || units == null || units.Length == 0)
        {
            return;
        }
        // Each unit's transform becomes the anchor at the same index, so SetRootOn(1) targets unit
        // 1.
        _positions = Array.ConvertAll<Unit, Transform>(units, obj => obj.GetTransform());

        Weapon weapon = units[0].GetWeapon();
        _animator.SetInteger(_paramWeaponType,
            weapon != null ? (int) weapon.animationType : (int) Weapon.AnimationType.None);
        _animator.SetInteger(_paramCameraType,
            weapon != null ? (int) weapon.cameraType : (int) Weapon.CameraType.None);
        _animator.SetBool(_paramFoeDead, foeDead);
        _animator.SetBool(_paramQte, qte);
        // When a unit has no animation, UnitType or EnemyUnitType keeps whatever value it last
        // had.
        if (units[0].GetAnimation() != null)
        {
            _animator.SetInteger(_paramUnitType, (int)units[0].GetAnimation().unitType);
        }
        if (units.Length > 1 && units[1].GetAnimation() != null)
        {
            _animator.SetInteger(_paramEnemyUnitType, (int)units[1].GetAnimation().unitType);
        }

        _units.Clear();
        _units.AddRange(units);

        _isPreparedWithTrackId = false;
        _isPrepared = true;
    }

    /// <summary>
    /// Track-id variant: Play will raise StartTrack instead of Start, and the unit list is left as
    /// it was.
    /// </summary>
    public void Prepare(Transform[] positions, int trackId)
    {
        if (!enabled || positions == null || positions.Length == 0)
        {
            return;
        }
        _positions = positions;
        _animator.SetInteger(_paramTrackId, trackId);

        _isPreparedWithTrackId = true;
        _isPrepared = true;
    }

	/// <summary>
	/// OneEnemy is written only if _isPrepared is true after the base call.
	/// </summary>
	public void Prepare(Transform[] positions, int trackId, bool oneEnemy)
	{
		Prepare(positions, trackId);
		if (_isPrepared)
		{
			_animator.SetBool(_paramOneEnemy, oneEnemy);
		}
	}

    public void Play(Camera camera)
	{
		if (!_isPrepared || camera == null)
		{
			return;
		}

        // If SetRootOn returns early on a missing or null anchor, the root is left at unit scale
        // instead of a stale one.
        root.localScale = Vector3.one;
       
        SetRootOn(0);
		_camera = camera;
        _cameraParent = _camera.transform.parent;

        _animator.SetInteger(_paramRandom, UnityEngine.Random.Range(0, RND_TRACKS));

        if (!_isPreparedWithTrackId)
        {
            _animator.SetBool(_paramStart, true);
        }
        else
        {
            _animator.SetBool(_paramStartTrack, true);
        }
        // Preparation is consumed, so a second Play needs a new Prepare.
        _isPrepared = false;
        _isPreparedWithTrackId = false;
        _isEnd = false;
    }

    public bool IsEnd()
    {
        return _isEnd;
    }

    public void SetRotationAngle(float angle)
    {
        _rotationAngle = angle;
    }

    public void SetParamFoeDead(bool dead)
    {
        if (!enabled)
        {
            return;
        }
        _animator.SetBool(_paramFoeDead, dead);
    }      

    public void SetParamXRayAndDamageSide(bool val, int damageSide)
    {
        if (!enabled)
        {
            return;
        }
        _animator.SetBool(_paramXray, val);
        _animator.SetInteger(_paramDamageSide, damageSide);
    }

    public void SetEnemyUnitType(UnitAnimation.UnitType unitType)
    {
        if (!enabled)
        {
            return;
        }
        _animator.SetInteger(_paramEnemyUnitType, (int)unitType);
    }

    public void SetBlendToTrack(bool val)
    {
        _blendToTrack = val;
    }

    /// <summary>
    /// Copies the anchor's full pose onto the root. An index outside the array is ignored: with one
    /// anchor, SetRootOn(1) leaves the root on anchor 0.
    /// </summary>
    private void SetRootOn(int index)
    {
        if (_positions == null || index < 0 || index >= _positions.Length)
        {
            return;
        }
        Transform trans = _positions[index];
        if (trans == null)
        {
            Debug.LogWarning("Null position");
            return;
        }

        root.position = trans.position;
        root.rotation = trans.rotation;
        root.localScale = trans.localScale;
        // The int cast skips tilts under one degree. For example, 0.7 becomes 0 and is skipped,
        // while 30 rotates the root 30 degrees about its right axis through its own position.
        if (index == 0 && (int)_rotationAngle != 0)
        {
            root.RotateAround(root.position, root.right, _rotationAngle);
        }
    }

    /// <summary>
    /// Puts the camera back under its saved parent and clears the play flags. Resetting Start and
    /// StartTrack keeps the animator from leaving Idle again on its own.
    /// </summary>
    private void Stop()
    {
        _camera.transform.parent = _cameraParent;
        _isEnd = true;
        _moveStarted = false;
        _rootOnEnemy = false;
        _animator.SetBool(_paramStart, false);
        _animator.SetBool(_paramStartTrack, false);
        _animator.SetBool(_paramFoeDead, false);
        _animator.SetBool(_paramOneEnemy, false);
        _animator.SetBool(_paramXray, false);
        _animator.SetInteger(_paramTrackId, 0);
        _rotationAngle = 0f;
    }

    private void OnSetRootOnUser()
    {
        SetRootOn(0);
    }

    private void OnSetRootOnEnemy()
    {
        SetRootOn(1);
        _rootOnEnemy = true;
    }

    /// <summary>
    /// The zero local pose makes the camera match rootBone exactly. Render then draws a frame at
    /// once with the new pose.
    /// </summary>
    private void AttachCamera()
    {
        Transform trans = _camera.transform;
        trans.parent = rootBone;
        trans.localPosition = Vector3.zero;
        trans.localRotation = Quaternion.identity;
        trans.localScale = Vector3.one;
        _camera.Render();
    }
}
