/*
 * Moves a camera rig. Drag pans rootTransform, pinch or the Jump button turns its yaw, scroll
 * changes mainCamera's height, and a raycast sets the rig's ground height. Panning is kept inside
 * a bounding box and optional level colliders. Update gives way completely while a mecanim track,
 * spline, shake or smooth restore is active. Otherwise it runs input and momentum, then the
 * SmoothMovement-driven rotation, move, zoom and height steps, and last aims the camera at
 * rootTransform. The Start methods save the camera's local pose before handing it over, so
 * RestoreTransform can return it afterwards.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraMovement : MonoBehaviour
{
	public Camera mainCamera;

    public GameObject boundingBox;

    public Transform rootTransform;

    public float moveTime = 0.15f;

    public float rotationTime = 0.15f;

    public float restoreTime = 0.15f;

    public float heightTime = 0.05f;

    /// <summary>
    /// Zoom limits on the camera's local y; IsInsideZoomRange uses Min and Max, so their order does
    /// not matter. scrollMul scales scroll input, and scrollBrakeMul strengthens the damping
    /// outside the range.
    /// </summary>
    public float maxZoom = 8f;
    public float minZoom = 20.75f;
    public float scrollMul = 2f;
    public float scrollBrakeMul = 2f;

/// <summary>
/// Latches the first two-finger gesture kind so zoom and rotate are not applied together; it clears
/// when fewer than two touches remain.
/// </summary>
private enum GestureState
	{
		None = 0,
		Zoom,
		Rotating
	};

	private bool _isMove;

	private SmoothMovement _mover;

	private bool _isRotate;

	private SmoothMovement _rotator;

	/// <summary>
	/// _startRotateByGesture marks a pinch rotation in progress; _startRotationAngle holds the root
	/// yaw at its start, to which the pinch's total angle is added.
	/// </summary>
	private bool _startRotateByGesture;

	private float _startRotationAngle;

	private bool _needRestoreRotate;

private bool _lockInput;

	/// <summary>
	/// Last root position found inside the bounds. Vector3.zero means none is known, and
	/// return-to-box then does nothing.
	/// </summary>
	private Vector3 _lastPositionInBox;

    /// <summary>
    /// False while an animated MoveTo runs, so drag input and momentum do not fight it.
    /// </summary>
    private bool _updateInput = true;

    /// <summary>
    /// Set when a drag leaves the bounds; once the drag stops, UpdateInput slides the root back to
    /// _lastPositionInBox.
    /// </summary>
    private bool _needReturnToBox;

    /// <summary>
    /// Lets SetBoxPosition recenter the bounding box. Moves made by input turn it off so the box
    /// stays where it is.
    /// </summary>
    private bool _needMoveBox = true;

	private Momentum _momentum;

	private CameraSplineMovement _splineMovement;

    private CameraMecanimMovement _mecanimMovement;

	private CameraShake _shakeMovement;

	private Vector3 _savedPosition;

	private Quaternion _savedRotation;

    private bool _isRestores;

    private SmoothMovement _restorer;

    private SmoothMovement _zoomMover;

    private bool _isZoomMove;

    /// <summary>
    /// Zoom counterparts of _lastPositionInBox and _needReturnToBox, with Vector3.zero again
    /// meaning "none known".
    /// </summary>
    private Vector3 _lastPositionInZoomRange;

    private bool _needReturnInZoomRange;

	/// <summary>
	/// When non-empty, a position also has to lie in at least one of these colliders to count as
	/// inside.
	/// </summary>
	private List<Collider> _levelBounds;
    private SmoothMovement _heightMover;
    /// <summary>
    /// Last ground height targeted, so a new height move is prepared only when the ground under the
    /// root changes.
    /// </summary>
    private float _oldHeight;
    private bool _stopUpdateHeight;
    private bool _stopUpdateLookAt;

private GestureState _gestureState;

	/// <summary>
	/// The box is unparented so it does not follow the root. UpdateLookAt runs before SaveTransform
	/// so the saved rotation already faces the root.
	/// </summary>
	private void Awake()
	{
        if (boundingBox != null)
        {
            boundingBox.transform.parent = null;
        }
		_momentum = new Momentum(0.8f);
        _splineMovement = GetComponent<CameraSplineMovement>();
        _mecanimMovement = (CameraMecanimMovement) FindObjectOfType(typeof(CameraMecanimMovement));
        _shakeMovement = GetComponent<CameraShake>();
        UpdateLookAt();
		SaveTransform();
		_mover = new SmoothMovement();
		_rotator = new SmoothMovement();
        _restorer = new SmoothMovement();
        _zoomMover = new SmoothMovement();
        _heightMover = new SmoothMovement();
		_levelBounds = new List<Collider>();
		_lastPositionInZoomRange = mainCamera.transform.localPosition;
	}

	private void Update()
	{
        // LookAt stays off after the track until RestoreTransform clears the flag, so the track's
        // final pose is not overwritten first.
        if (_mecanimMovement != null && !_mecanimMovement.IsEnd())
        {
            _stopUpdateLookAt = true;
            return;
        }

        if (_splineMovement != null && _splineMovement.IsMove())
        {
            return;
        }

		if (_shakeMovement != null && !_shakeMovement.IsEnd())
		{
			return;
		}

        if (_isRestores)
        {
            UpdateRestore();
            return;
        }
		
		// Space bar turns a quarter; ignored while a rotation is animating.
		if (!_isRotate && Input.GetButtonDown("Jump"))
		{
			Rotate(90f, true, false);
		}
		// Input runs first because gestures stop the rotator and zoom mover before their Update
		// steps run. LookAt runs last so the camera faces the root's final position this frame.
		UpdateInput();
		UpdateMomentum();
		UpdateRotate();
		UpdateMove();
		UpdateZoomMove();
        UpdateHeight();
		UpdateLookAt();
	}

	public void MoveTo(GameObject obj, bool force = false, bool dropVelocity = true)
	{
		if (obj == null)
		{
			return;
		}
		MoveTo(obj.transform.position, force, dropVelocity);
	}

/// <summary>
/// Clears _lastPositionInBox and momentum. With force, the root teleports and the box recenters.
/// Otherwise a SmoothMovement runs over moveTime, with input and height tracking paused until
/// UpdateMove sees it end.
/// </summary>
public void MoveTo(Vector3 position, bool force = false, bool dropVelocity = true)
	{
        _lastPositionInBox = Vector3.zero;
		_momentum.Reset();

		_isMove = !force;
        _updateInput = !_isMove;

        if (force)
		{
			rootTransform.position = position;
            SetBoxPosition(rootTransform.position);
            _needMoveBox = true;
            _stopUpdateHeight = false;
        }
		else
		{
            _mover.Prepare(rootTransform, position, rootTransform.rotation,
                moveTime, false, dropVelocity);

            _stopUpdateHeight = true;
		}
	}

	/// <summary>
	/// Ignored while a rotation is running. With addToCurrent, the degrees are added to the current
	/// yaw: from 350, a call with 90 passes 440 to Utils.ClampAngle.
	/// </summary>
	public void Rotate(float degree, bool addToCurrent = true, bool force = false)
	{
		if (_isRotate)
		{
			return;
		}
		_isRotate = true;
		if (addToCurrent)
		{
			degree += rootTransform.rotation.eulerAngles.y;
		}
		degree = Utils.ClampAngle(degree);
		Quaternion targetQuat = Quaternion.Euler(new Vector3(0, degree, 0));
		if (!force)
		{
            _rotator.Prepare(rootTransform.transform, rootTransform.position, targetQuat,
					rotationTime, false, true);
		}
		else
		{
			rootTransform.rotation = targetQuat;
		}
	}

	public void StartSplineMove(int splineId, Transform trans = null)
	{
		if (_splineMovement != null)
		{
			SaveTransform();
			_splineMovement.StartMove(splineId, trans);
		}
	}

    /// <summary>
    /// The attack angle must be set before Play, because Play's SetRootOn(0) applies it.
    /// </summary>
    public void StartTrackMove(Unit[] units, bool foeDead = false, bool qte = false, float attackAngle = 0f)
    {
        if (_mecanimMovement != null)
        {
			SaveTransform();
			_mecanimMovement.SetRotationAngle(attackAngle);
			_mecanimMovement.Prepare(units, foeDead, qte);
			_mecanimMovement.Play(mainCamera);
		}
	}

	public void StartTrackMove(Transform[] positions, int trackId)
	{
		if (_mecanimMovement != null)
		{
			SaveTransform();
			_mecanimMovement.Prepare(positions, trackId);
			_mecanimMovement.Play(mainCamera);
		}
	}

	/// <summary>
	/// The enemy type is written after Prepare and before Play so the track starts with it.
	/// </summary>
	public void StartShowTrackMove(Transform[] positions, int trackId,
		UnitAnimation.UnitType unitType, bool oneEnemy)
	{
		if (_mecanimMovement != null)
		{
			SaveTransform();
			_mecanimMovement.Prepare(positions, trackId, oneEnemy);
			_mecanimMovement.SetEnemyUnitType(unitType);
			_mecanimMovement.Play(mainCamera);
		}
	}


	public void SetParamFoeDead(bool dead)
    {
        if (_mecanimMovement != null)
        {
            _mecanimMovement.SetParamFoeDead(dead);
        }
    }

	public void SetParamXRayAndDamageSide(bool val, int damageSide)
	{
		if (_mecanimMovement != null)
		{
			_mecanimMovement.SetParamXRayAndDamageSide(val, damageSide);
		}
	}

	public void Shake(float duration)
	{
		if (_shakeMovement != null)
		{
			_shakeMovement.Shake(duration);
		}
	}

	public void SaveTransform()
	{
		_savedPosition = mainCamera.transform.localPosition;
		_savedRotation = mainCamera.transform.localRotation;
	}

	/// <summary>
	/// Turns LookAt back on. The smooth path animates the camera back over restoreTime, and Update
	/// does nothing else until it finishes.
	/// </summary>
	public void RestoreTransform(bool smooth = false)
	{
        _stopUpdateLookAt = false;
		if (!smooth)
		{
			mainCamera.transform.localPosition = _savedPosition;
			mainCamera.transform.localRotation = _savedRotation;
		}
		else
		{
            _isRestores = true;
		    _restorer.Prepare(mainCamera.transform, _savedPosition, 
                            _savedRotation, restoreTime, true, true);
		}
	}

	public void SetLockInput(bool val)
	{
		_lockInput = val;
	}

	public bool IsInputLocked()
	{
		return _lockInput;
	}

    /// <summary>
    /// Covers MoveTo, spline, mecanim track and restore; rotation, zoom, height and shake are not
    /// counted.
    /// </summary>
    public bool IsMove()
    {
        return _isMove || (_splineMovement != null &&
               _splineMovement.IsMove()) || 
               (_mecanimMovement != null && !_mecanimMovement.IsEnd())||
               _isRestores;
    }

    public bool IsRestores()
    {
        return _isRestores;
    }

	/// <summary>
	/// Null or already-listed colliders are ignored.
	/// </summary>
	public void AddLevelBound(Collider bound)
	{
		if (bound == null || _levelBounds.Contains(bound))
		{
			return;
		}
		_levelBounds.Add(bound);
	}

    private void UpdateRestore()
    {
        if (!_isRestores)
        {
            return;
        }
        _isRestores = _restorer.Update();
    }

	/// <summary>
	/// The box follows the root on every step (subject to _needMoveBox). When the move ends, input,
	/// box tracking and height tracking resume.
	/// </summary>
	private void UpdateMove()
    {
        if (!_isMove)
        {
            return;
        }
        bool moveContinue = _mover.Update();
		SetBoxPosition(rootTransform.position);
		if (!moveContinue)
		{
            _isMove = false;
            _updateInput = true;
            _needMoveBox = true;
            _stopUpdateHeight = false;
		}
	}

    private void UpdateZoomMove()
    {
        if (!_isZoomMove)
        {
            return;
        }
        _isZoomMove = _zoomMover.Update();
    }

    private void UpdateRotate()
    {
        if (!_isRotate)
        {
            return;
        }
        _isRotate = _rotator.Update();
    }

    /// <summary>
    /// Casts straight down from y 99999 against the "Cell" layer. The target height is the hit
    /// object's own y, not the hit point. The height mover is advanced every frame, but a new move
    /// starts only when that height changes.
    /// </summary>
    private void UpdateHeight()
    {
        if (_isRestores || _stopUpdateHeight)
        {
            return;
        }

        _heightMover.Update();

        Vector3 origin = rootTransform.position;

        origin.y = 99999f;
        Ray ray = new Ray(origin, Vector3.down);
        int layer = 1 << LayerMask.NameToLayer("Cell");
        RaycastHit hitInfo;
        if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, layer))
        {
            float newHeight = hitInfo.collider.gameObject.transform.position.y;
            if (Mathf.Abs(newHeight - _oldHeight) > float.Epsilon)
            {
                _oldHeight = newHeight;
                Vector3 target = rootTransform.position;
                target.y = newHeight;

                _heightMover.Prepare(rootTransform, target, rootTransform.rotation, 
                                    heightTime, false, false);
            }
        }
    }

	private void UpdateInput()
	{
		if (!_updateInput || _lockInput)
		{
			return;
		}
		bool isScrolled = SingletonOneScene<InputManager>.Instance().IsScrolled();
		bool isRotating = SingletonOneScene<InputManager>.Instance().IsRotating();
		bool isZoomOrRotate = SingletonOneScene<InputManager>.Instance().IsPressed()
                && SingletonOneScene<InputManager>.Instance().IsDrag() || isScrolled || isRotating;

		if (_gestureState == GestureState.None)
		{
			if (isRotating)
			{
				_gestureState = GestureState.Rotating;
			}
			else if (isScrolled)
			{
				_gestureState = GestureState.Zoom;
			}
		}
		else if (SingletonOneScene<InputManager>.Instance().GetTouchCount() < 2)
		{
			_gestureState = GestureState.None;
		}
		
		// When a pinch rotation ends, the yaw snaps to the next multiple of 90 in the pinch's
		// direction. At yaw 100 the fraction is 0.111: a positive pinch rotates 80 degrees to 180,
		// a negative one rotates -10 to 90.
		if (!isRotating && _startRotateByGesture)
		{
			float angle = rootTransform.rotation.eulerAngles.y;
            float pinchAngle = SingletonOneScene<InputManager>.Instance().GetRotationAngle();

            float currFracRot = angle / 90f;
            currFracRot -= Mathf.Floor(currFracRot);

            currFracRot = pinchAngle < 0.0f ? -currFracRot : (1.0f - currFracRot);

            Debug.Log("Current angle " + angle + " fractional " + currFracRot*90f);

            Rotate(90f * currFracRot); 
			_startRotateByGesture = false;
		}
		
		// Once the zoom gesture ends, the camera animates back to the last in-range zoom position.
		if (_gestureState != GestureState.Zoom && 
            !_isZoomMove &&
			!_lastPositionInZoomRange.Equals(Vector3.zero) &&
			_needReturnInZoomRange)
		{
			InputGoToZoom(_lastPositionInZoomRange, false);
			_needReturnInZoomRange = false;
            return;
		}

		// With no drag or gesture under way, a root that was dragged out of the bounds slides
		// back.
		if (!isZoomOrRotate)
		{
			if (!_isMove && !_lastPositionInBox.Equals(Vector3.zero) && _needReturnToBox)
			{
				InputGoToPosition(_lastPositionInBox, false);
				_needReturnToBox = false;
			}
		}
		else
		{			
			if (SingletonOneScene<InputManager>.Instance().IsPressed() && 
                SingletonOneScene<InputManager>.Instance().IsDrag() && 
                SingletonOneScene<InputManager>.Instance().GetTouchCount() < 2)
			{
                /////////////////movement//////////////////
				if (_isMove)
				{
					InputGoToPosition(rootTransform.position, true);
				}
				Vector2 delta = SingletonOneScene<InputManager>.Instance().GetDelta();
                Vector2 from = SingletonOneScene<InputManager>.Instance().GetPosition();
				// The screen delta is projected to world through two points and negated, so the
				// scene follows the finger.
				Vector2 to = from + delta;
				Vector3 targetWorld = Utils.ScreenPointToWorld(to, mainCamera);
				Vector3 fromWorld = Utils.ScreenPointToWorld(from, mainCamera);
				Vector3 change = targetWorld - fromWorld;

				Vector3 result = new Vector3(change.x * -1f, 0f, change.z * -1f);

                // Momentum keeps the unrotated vector because UpdateMomentum applies Rotate
                // itself.
                _momentum.AddMove(result);
				result = Rotate(result);
				// Outside the bounds the step shrinks with distance from the last inside point: at
				// 0.5 units it is divided by 5, and within 0.1 the divisor stays 1.
				if (!IsInsideBox(rootTransform.position))
				{
					float dist = Vector3.Distance(rootTransform.position, _lastPositionInBox);
					if (dist < 0.00000001f)
					{
						dist = 0.00000001f;
					}
                    result /= Mathf.Max(dist * 10, 1f);    
				}
				rootTransform.Translate(result);
				if (IsInsideBox(rootTransform.position))
				{
					_lastPositionInBox = rootTransform.position;
				}
                else
                {
                    _needReturnToBox = true;
                }
			}
			else if (_gestureState != GestureState.None)
			{
                ////////////////////Zoom////////////////////
                if (_gestureState == GestureState.Zoom)
                {
                    Vector3 zoomDelta;

                    // Scrolling cancels any animated return into range.
                    if (_zoomMover.IsMove())
                    {
                        _zoomMover.Stop();
                    }

                    zoomDelta = new Vector3(0f, SingletonOneScene<InputManager>.Instance().GetScrollDelta(), 0f);
                    zoomDelta *= scrollMul;

                    Vector3 currentPosition = mainCamera.transform.localPosition;

                    // Outside the range the step is divided by the square of distance times
                    // scrollBrakeMul; 1 unit out with the default 2 gives 4. Below minZoom, which
                    // with the defaults is the close side, it is 20 times stronger.
                    if (!IsInsideZoomRange())
                    { 
                        float multiple = Vector3.Distance(currentPosition, _lastPositionInZoomRange);
                        multiple *= scrollBrakeMul;
                        multiple *= multiple;

                        if (currentPosition.y < minZoom)
                        {
                            multiple *= 20f;
                        }

                        zoomDelta /= multiple;
                    }

                    mainCamera.transform.position -= zoomDelta;
                    
                    if (!IsInsideZoomRange())
                    {
                        _needReturnInZoomRange = true;
                    }
                    else
                    {
                        _lastPositionInZoomRange = currentPosition;
                    }
                }
                ///////////////////////Rotating///////////////////////////
                if (_gestureState == GestureState.Rotating)
                {
                    // A pinch overrides any animated rotation and sets yaw absolutely from the
                    // angle at the gesture's start.
                    if (_rotator.IsMove())
                    {
                        _rotator.Stop();
                    }
                    if (!_startRotateByGesture)
                    {
                        _startRotationAngle = rootTransform.rotation.eulerAngles.y;
                        _startRotateByGesture = true;
                    }

                    float deltaAngle = SingletonOneScene<InputManager>.Instance().GetRotationAngle();
                    float newRotAngle = _startRotationAngle + deltaAngle;

                    Quaternion targetRot = Quaternion.Euler(new Vector3(0, newRotAngle, 0));
                    rootTransform.rotation = targetRot;
                }
			}
		}
    }

	/// <summary>
	/// The glide runs only without an animated move, with input enabled, with momentum left and
	/// while nothing is pressed. A step that would leave the bounds is undone and the momentum
	/// dropped.
	/// </summary>
	private void UpdateMomentum()
	{
		_momentum.Update(0f);
		if (_isMove || !_updateInput || !_momentum.IsMomentumLeft() ||
            SingletonOneScene<InputManager>.Instance().IsPressed())
		{
			return;
		}
		Vector3 momentumValue = _momentum.val;
		momentumValue = Rotate(momentumValue);
		Vector3 temp = rootTransform.position;
		rootTransform.Translate(momentumValue);
		if (!IsInsideBox(rootTransform.position))
		{
			rootTransform.position = temp;
			_momentum.Reset();
		}
			
		_lastPositionInBox = rootTransform.position;
	}

	private void UpdateLookAt()
	{
        if (_stopUpdateLookAt)
        {
            return;
        }

		mainCamera.transform.LookAt(rootTransform);
	}

	/// <summary>
	/// Remaps a pan vector by the root's yaw band. Near 180 it is negated. Near 90 z is flipped and
	/// then x and z are swapped: (1,0,2) becomes (-2,0,1). Near 270 x is flipped and then they are
	/// swapped. Any other yaw leaves it unchanged.
	/// </summary>
	private Vector3 Rotate(Vector3 val)
	{
		Vector3 result = val;

		float angle = rootTransform.rotation.eulerAngles.y;
		bool inverted = false;

        if (angle > 170f && angle < 190f)
		{
			result *= -1;
		}
		else if (angle > 80f && angle < 110f)
		{
			result.z *= -1;
			inverted = true;
		}
		else if (angle > 260f && angle < 280f)
		{
			result.x *= -1;
			inverted = true;
		}
		if (inverted)
		{
			float temp = result.x;
			result.x = result.z;
			result.z = temp;
		}
		return result;
	}

	private void SetBoxPosition(Vector3 position)
	{
		if (boundingBox == null || !_needMoveBox)
		{
            return;
        }

		position.y = 0;

		boundingBox.transform.position = position;
	}

	/// <summary>
	/// The position is flattened to y 0, so the bounds must span y 0. A missing box counts as
	/// inside, and level colliders, when present, must also contain the point.
	/// </summary>
	private bool IsInsideBox(Vector3 position)
	{
		position.y = 0;
		bool result = true;
        if (boundingBox != null)
        {
            result = boundingBox.renderer.bounds.Contains(position);
        }

		if (result && _levelBounds.Count > 0)
		{
			result = false;
			foreach(Collider bound in _levelBounds)
			{
				if (bound.bounds.Contains(position))
				{
					result = true;
					break;
				}
			}
		}
		return result;
	}

    private bool IsInsideZoomRange()
    {
        return mainCamera.transform.localPosition.y > Mathf.Min(minZoom, maxZoom) &&
                mainCamera.transform.localPosition.y < Mathf.Max(minZoom, maxZoom);
    }

	/// <summary>
	/// MoveTo zeroes _lastPositionInBox, so it is saved and put back. The box is pinned and input
	/// stays enabled even during an animated move.
	/// </summary>
	private void InputGoToPosition(Vector3 position, bool force)
	{
		Vector3 lastPos = _lastPositionInBox;

        _needMoveBox = false;

		MoveTo(position, force);

		_lastPositionInBox = lastPos;

        _updateInput = true;
	}

    /// <summary>
    /// Saves and restores _lastPositionInZoomRange around the move so the return target stays the
    /// same.
    /// </summary>
    private void InputGoToZoom(Vector3 position, bool force)
    {
        Vector3 lastPos = _lastPositionInZoomRange;

        _isZoomMove = !force;

        if (!force)
        {
            _zoomMover.Prepare(mainCamera.transform,
                position, mainCamera.transform.localRotation,
                moveTime, true, true);
        }
        else
        {
            mainCamera.transform.localPosition = position;
        }

        _lastPositionInZoomRange = lastPos;
    }
}
