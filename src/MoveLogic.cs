/*
 * Runs a unit's move or jump card as a state machine held in _state, advanced each frame by Update
 * and also by server responses, server events and the game's Jump event. For the local player, a
 * cell is picked through a cell selection and a path is built with PathFinder, trimmed to the
 * card's move points. A UseCard request is then sent, and its reply starts a walk along a spline
 * or a straight-line jump. After arrival the code waits for animations and the camera, then a
 * facing is chosen and confirmed with the server. Prepared from a CardUsed event, selection and
 * requests are skipped and the server's target and direction are replayed.
 */
using UnityEngine;
using System.Collections.Generic;
using SelroVan.GameData;
using SelroVan.Events;
using SelroVan.PathFind;
using static SelroVan.ServerUnit;
using SelroVan.Utils; // for UseCardProcessor
using SelroVan.Operations;

/// <summary>
/// Перемещение юнита, прыжок, поворот - смотря как вызвали
/// 
/// PathLength - как я сделал, что из линейной скорости вычеслял скорость при сплайновом движении
/// </summary>
public class MoveLogic : AbstractLogic {

	public enum State {
		//------------------------------------
		// for client
		SelectCell,               // select target cell. Exit from this state when player pressed Ok button.
		WaitingMoveConfirm,       // wait for response from server. Exit from this state when we got response from server.
		Move,                     // walk on cell by cell. Exit from this state when unit stay on target point.
		//------------------------------------
		// for trigger event
		WaitingJump,              // wait for walk animation before jump. Exit from this state when this animation was done.
		Jump,                     // jumping. Exit from this state when unit stay on target point.
		//------------------------------------
		// common
		WaitingAnimationFinish,   // wait out animations ending.
		/// <summary>
		/// Waits for the camera to stop before ending or moving on to the facing step.
		/// </summary>
		WaitingCameraTrackFinish,
		//------------------------------------
		// for client
		SelectDirection,            // select direction for unit. Exit from this state when player pressed Ok button.
		RotateToDirection,          // rotate unit to selected direction. Exit from this state when unit finished his rotation.
		/// <summary>
		/// The rotation is done locally; this state waits for the server to confirm it.
		/// </summary>
		WaitingRotationConfirm,
		//------------------------------------
		// for trigger event
		WaitingRotationEvent
	};

	private Transform			_transform;

	/// <summary>
	/// Cell the unit stood on at Prepare; the path and a jump's facing are measured from it.
	/// </summary>
	private Cell				_startCell;
	private Cell				_endCell;

	private Cell				_rotateCell;
	private Direction			_rotateDirection;

	private CellPath			_path;
	private List<Cell>			_waypoints;
	private SimpleSpline		_spline;
	private CellMap				_map;

	private Vector3				_direction;
	private Vector3				_destination;
	private Cell				_destinationCell;
	/// <summary>
	/// Straight-line distance left to the current waypoint, or to the jump's end; it decides
	/// arrival, while spline progress only places the unit.
	/// </summary>
	private float				_distance;

	private float				_splineMoveSpeed;		// для того, чтобы в процессе движения движения менялась скорость
	private float				_passedSplineDistance;	// для того, чтобы в процессе движения движения менялась скорость

	/// <summary>
	/// Index of the next waypoint to head for; BuildPath sets it to 1 so the start cell is skipped.
	/// </summary>
	private int					_currentIndex;

	private int					_movePoints;

	private SelectLogic			_select;

	public float				moveSpeed = 3.0f;
	private bool				_isJump = false;

	private bool				_rotationConfirmed = false;		// was rotation confirmed by server
	private bool				_rotationReceived = false;		// was rotation event received from server

	private bool				_isInterrupted = false;
	private State				_state;

	/// <summary>
	/// When set, only these cells are accepted as the move target and the facing, with the facing
	/// compared by i and j.
	/// </summary>
	private Cell				_fixedMoveCell;
	private Cell				_fixedDirection;

	/// <summary>
	/// Set when the player confirmed the unit's own cell; the card is then sent to the server
	/// later, together with the chosen direction.
	/// </summary>
	private bool				_didntMoved = false;
	private bool				_killedByOverwatch = false;

	//-------------------------------------------------------------------------
	public MoveLogic(bool isJump = false) {
		_isJump = isJump;

		_spline = new SimpleSpline();
		_spline.autoCalc = false;

		_state = State.SelectCell;
		_isEnd = false;
	}

	//-------------------------------------------------------------------------
	override public void Prepare(Unit unit, CardData card, int cardIndex, bool isMainLogic)
	{
		base.Prepare(unit, card, cardIndex, isMainLogic);

		_map = SingletonOneScene<GameLogic>.Instance().Map();
		// An ended logic or a missing map skips straight to the end-of-move wait.
		if (IsEnd() || _map == null) {
			EndMove();
			return;
		}

		_transform = unit.GetTransform();
		_endCell = null;

		_startCell = _unit.cell;

		// Move points come from the card for this unit; they cap the shown range and, in
		// BuildPath, the path length.
		_movePoints = _card.GetMovePointsOrJumpRange(_unit.GetServerUnit());

		_currentIndex = 0;
		_destination = Vector3.zero;
		_direction = Vector3.zero;

		_select = SelectLogicFactory.Create(CardData.SelectionType.Cell);
		_select.Init(unit);
		_select.PrepareCellMaterials(Cell.Materials.MoveNormal, Cell.Materials.MoveSelected, Cell.Materials.MoveNormal, Cell.Materials.None);
		_select.SetShowExtendedRange(true);
		_select.PrepareShowRange(card, _movePoints, false, _isJump);

		if (_isJump)
			_unit.UseWeapon(_card);

		_isEnd = false;
	}

	override public void Prepare(CardUsedEvent e, bool isMainLogic)
	{
		switch (e.id)
		{
		case EventId.CardUsed:
			{
				Unit unit = SingletonOneScene<GameLogic>.Instance().FindUnit(e.unitId);
				CardData card = CardsDB.Get(e.cardId);
				CellMap map = SingletonOneScene<GameLogic>.Instance().Map();
				if (unit != null && card != null && map != null) {
					// Marks the move as replayed from the server, which later states check to skip
					// requests and player choices.
					_prepareFromServerEvent = true;

					Prepare(unit, card, -1, isMainLogic);
					_unit.SetHighlightVisible(false);
					SetUnitsStatsVisible(false, false);
					CheckOverwatchKill(e.triggeredEvents);

					_endCell = map.GetCell(e.targetI, e.targetJ);
					// A target equal to the unit's cell means no movement: the logic goes straight
					// to the end wait and only the camera moves.
					if (_endCell == unit.cell) {
						EndMove();
						MoveCameraToPosition(unit.GetTransform().position);
					} else {
						BuildPath();
						StartMove();
					}

					AddUsedCard(card, false, !SingletonOneScene<GameLogic>.Instance().IsOurTeam(unit.team), true);
				}
			}
			break;

		default:
			Debug.LogError("Wrong server event id for prepare : " + e.id);
			break;
		}
	}

	//-------------------------------------------------------------------------
	override public void Clear()
	{
		base.Clear();

		// Drops the path highlight from all waypoints before the selection clears its range.
		SetWaypointsMaterial(Cell.Materials.None);

		if(_select != null)
			_select.Clear();

		// A server event whose unit was not found ends the logic with no unit.
		if (_unit != null) {
			if (_isJump)
				_unit.EndUseWeapon();

			_unit.SetHighlightVisible(true);
		}
		SetUnitsStatsVisible(true, false);
		_killedByOverwatch = false;
	}

	//-------------------------------------------------------------------------
	override public void Update()
	{
		if (IsEnd())
			return;

		// All states pause while the camera is travelling to a position.
		if (IsCameraMoveToPosition())
			return;

		switch (_state)
		{
		case State.SelectCell:				UpdateSelectCell(); break;
		case State.WaitingMoveConfirm:		break; // do nothing. Wait response receiving.
		case State.WaitingRotationConfirm:	UpdateWaitingForRotationConfirm(); break;
		case State.Move:					UpdateMove(); break;
		case State.WaitingJump:				break; // do nothing. Wait animation finished.
		case State.Jump:					UpdateJump(); break;
		case State.WaitingAnimationFinish:	UpdateWaitingAnimationFinish(); break;
		case State.WaitingCameraTrackFinish:UpdateWaitingCameraTrackFinish(); break;
		case State.SelectDirection:			UpdateSelectDirection(); break;
		case State.RotateToDirection:		UpdateRotateToDirection(); break;
		case State.WaitingRotationEvent:	UpdateWaitingRotationEvent(); break;
		}
	}

	void UpdateWaitingRotationEvent()
	{
	}

	void UpdateWaitingForRotationConfirm()
	{
		if (_rotationConfirmed)
			RotationEnded();
	}

	//-------------------------------------------------------------------------
	public State GetCurrentState() {
		return _state;
	}

	public void SetFixedMoveCellAndDirection(Cell fixedMoveCell, Cell fixedDirection)
	{
		_fixedMoveCell = fixedMoveCell;
		_fixedDirection = fixedDirection;
	}

	//-------------------------------------------------------------------------
	public bool IsPathBuilded() {
		return _waypoints != null && _waypoints.Count > 0;
	}

	//-------------------------------------------------------------------------
	private void VisitTriggers(Cell currentCell, bool isLastStep = false)
	{
		SingletonOneScene<GameLogic>.Instance().VisitTriggers(_unit.GetServerUnit(), currentCell.data, isLastStep);
	}

	private bool VisitCell(Cell currentCell, bool isLastStep)
	{
		return SingletonOneScene<GameLogic>.Instance().VisitCell(_unit.GetServerUnit(), currentCell.data, isLastStep);
	}

	override public void OnEvent(GameLogic.Events eventId, object args)
	{
		switch (eventId)
		{
		case GameLogic.Events.Jump:
			_state = State.Jump;
			break;
		}
	}

	override public bool CanBeCanceled()
	{
		// Cancelling is allowed only while a cell is being picked, before any request has gone to
		// the server.
		return _state == State.SelectCell;
	}

	//-------------------------------------------------------------------------
	public void EndMove()
	{
		// The end cell becomes wherever the unit actually stands, which is what UseCardAsMove
		// later sends; this needs a unit.
		_endCell = _unit.cell;

		_state = State.WaitingAnimationFinish;
	}

	public DirectionSelectLogic GetDirectionSelectLogic()
	{
		// The cast holds only in this state, because StartSelectDirection has replaced the cell
		// selection with a direction selection.
		return _state == State.SelectDirection	? (DirectionSelectLogic)_select
												: null;
	}

	override public void OnServerResponse(AbstractResponse response)
	{
		// A UseCard reply after a no-move confirm answers the UseCardAsMove request, so it counts
		// as a rotation reply rather than a move reply.
		if (response.code == OperationCodes.ChangeUnitDirection || (response.code == OperationCodes.UseCard && _didntMoved))
		{
			if (_prepareFromServerEvent)
				StartRotateToDirection();
			else
				_rotationConfirmed = true;
		}
		else if (response.code == OperationCodes.UseCard)
		{
			// Only a move still waiting for confirmation is started; in any other state a UseCard
			// reply only updates the overwatch flag.
			if(_state == State.WaitingMoveConfirm)
				StartMove();

			CheckOverwatchKill(response.triggeredEvents);
		}
	}

	//-------------------------------------------------------------------------
	void CheckOverwatchKill(AbstractGameEvent[] triggeredEvents)
	{
		if (triggeredEvents == null) return;

		// Looks for overwatch shots among the triggered events and stops at the first one whose
		// processor reports that the target will die.
		foreach (AbstractGameEvent e in triggeredEvents) {
			if (e.id != EventId.OverwatchUsed) continue;

			OverwatchUsedEvent overwatchEvent = (OverwatchUsedEvent)e;
			UseCardProcessor p = overwatchEvent.cardUsedEvent.useCardProcessor;
			_killedByOverwatch = p.TargetWillDie();

			if (_killedByOverwatch) {
				Log.Debug("Unit Killed by Overwatch");
				break;
			}
		}
	}

	//-------------------------------------------------------------------------
	private void RotationEnded()
	{
		_unit.SetDirection(_rotateDirection);
		_isEnd = true;
	}

	//-------------------------------------------------------------------------
	override public void OnServerEvent(AbstractEvent e) {
		if (e.id == EventId.UnitChangedDirection) {
			_rotateDirection = ((UnitChangedDirectionEvent)e).direction;

			// If the move has already reached the direction wait, rotation starts now; otherwise
			// the flag lets UpdateWaitingCameraTrackFinish start it later.
			if (_state == State.WaitingRotationEvent)
				StartRotateToDirection();

			_rotationReceived = true;
			_rotationConfirmed = true; // if this is event from trigger, trigger should be skipped
		}
	}

	//-------------------------------------------------------------------------
	private void UpdateSelectCell()
	{
		// Without a selection there is nothing to pick, so the move ends at once, or the logic
		// simply ends when there is no unit.
		if (_select == null) {
			if (_unit != null)
				EndMove();
			else
				_isEnd = true;
			return;
		}

		// Update returns true while the player is still choosing and false once a selected cell is
		// clicked again.
		if (_select.Update())
		{
			Cell target = (Cell)_select.GetTarget();
			// A new target rebuilds the path; when a fixed move cell is set, only that cell is
			// taken.
			if ((_endCell != target && _fixedMoveCell == null) || (_endCell != target && target == _fixedMoveCell)) {
				_endCell = target;
				BuildPath();
			}
		}
		else if (_waypoints != null && _waypoints.Count > 0)
		{
			SingletonOneScene<GameLogic>.Instance().SetUnitControlsVisible(false, false);
			// A one-cell path equal to the end cell means the unit's own cell was confirmed, for
			// example a path from the start cell to itself. No request is sent now, and the card
			// goes out later with the rotation instead.
			if (_waypoints.Count == 1 && _waypoints[0] == _endCell) {
				EndMove();
				_select.Clear();
				SetWaypointsMaterial(Cell.Materials.None);
				_unit.SetHighlightVisible(false);
				_endCell = _unit.cell;
				_didntMoved = true;
			}
			else {
				_state = State.WaitingMoveConfirm;
				// Sends the card with the chosen cell; the UseCard reply in OnServerResponse then
				// starts the move.
				ServerRequest.UseCard(_cardIndex, _endCell.i, _endCell.j, true);
			}
		}
	}

	private void UpdateMove()
	{
		// PathLength - как я сделал, что из линейной скорости вычеслял скорость при сплайновом движении
		if (_direction.Equals(Vector3.zero) &&
			!NextWaypoint())
			return;

		// update linear values
		float delta = moveSpeed * Time.deltaTime;
		// Linear distance shrinks at moveSpeed while spline progress grows at _splineMoveSpeed;
		// SetupSpline tunes the two so both run out together.
		_distance -= delta;
		_passedSplineDistance += _splineMoveSpeed * Time.deltaTime;

		// move from one point to another
		if (_distance < 0.0f)
		{
			// Any overshoot past the waypoint is carried into the next segment: at -0.05, a next
			// segment of 1.0 starts at 0.95.
			float distanceOverPass = Mathf.Abs(_distance);

			Cell prevCell = _unit.cell;
			_unit.SetCell(_destinationCell);
			Cell currentCell = _destinationCell;

			bool isEndMove = false;
			//--------------------------
			_isInterrupted = VisitCell(_destinationCell, IsLastWaypoint());
			//--------------------------

			// after update position next time we need make another move action
			if (_isInterrupted)
			{
				// An interrupted step leaves the unit facing along the last step, from the
				// previous cell to this one.
				_unit.SetDirection(GameUtils.GetDirection(prevCell.data, _destinationCell.data));
				_unit.RotateByCurrentDirection();
			}

			// Walking continues only when no interruption happened and another waypoint exists;
			// otherwise the move ends and the walk animation stops.
			if (!_isInterrupted && NextWaypoint()) {
				_distance -= distanceOverPass;
				UpdateSplineMove(); // коррекция position согласно сплайну
			}
			else {
				EndMove();
				if (_unit.GetAnimation() != null)
					_unit.GetAnimation().Walk(false);
				isEndMove = true;
			}

			// Triggers run after the cell update and are flagged as last when this arrival ended
			// the move.
			VisitTriggers(currentCell, isEndMove);
		}
		// move from point to point
		else {
			UpdateSplineMove(); // коррекция position согласно сплайну
		}

		if(_cameraMovement != null)
			_cameraMovement.MoveTo(_transform.gameObject, false, false);
	}

	//-------------------------------------------------------------------------
	private void UpdateJump()
	{
		// update linear values
		float delta = moveSpeed * Time.deltaTime;
		_distance -= delta;

		// jump in end position
		if (_distance < 0.0f)
		{
			// A jump reaches its cells only on landing: the triggers of every waypoint run in
			// order, with the last one flagged, and then the end cell is visited.
			foreach (Cell waypoint in _waypoints) {
				VisitTriggers(waypoint, waypoint == _waypoints[_waypoints.Count - 1]);
			}

			//--------------------------
			_isInterrupted = VisitCell(_endCell, true);
			//--------------------------

			_unit.SetCell(_endCell);
			// Snaps to the landing point, since this frame's step was not applied.
			_transform.position = _destination;

			if(_isInterrupted) {
				_unit.SetDirection(GameUtils.GetDirection(_startCell.data, _endCell.data));
				_unit.RotateByCurrentDirection();
			}
			EndMove();
		}
		// jump from point to point
		else {
			Vector3 position = _transform.position;
			position += _direction * delta;
			_transform.position = position;
		}

		if(_cameraMovement != null)
			_cameraMovement.MoveTo(_transform.gameObject, false, false);
	}

	//-------------------------------------------------------------------------
	private void UpdateWaitingAnimationFinish()
	{
		UnitAnimation animation = _unit.GetAnimation();
		// Moves on only once no walk, jump, death or damage animation is playing, or when the unit
		// has no animation.
		if (animation == null || (!animation.IsWalk() && !animation.IsJump() && !animation.IsDeath() && !animation.IsTakeDamage()))
		{
			SingletonOneScene<GameLogic>.Instance().SendEvent(GameLogic.Events.EndMove);
			SingletonOneScene<GameLogic>.Instance().GetLogicProcessor().PassBackCurrentGameAction();

			_state = State.WaitingCameraTrackFinish;
		}
	}

	//-------------------------------------------------------------------------
	void UpdateWaitingCameraTrackFinish()
	{
		if (_cameraMovement == null || !_cameraMovement.IsMove())
		{
			// An interrupted move, an ended game or an overwatch kill skips the facing step.
			if (_isInterrupted || _receivedGameEndedEvent || _killedByOverwatch) {
				_isEnd = true;
			}
			else {
				// Replayed moves use the server's direction and wait for its event if it has not
				// come yet; the local player picks a direction instead.
				if (_prepareFromServerEvent)
				{
					if (_rotationReceived)
						StartRotateToDirection();
					else
						_state = State.WaitingRotationEvent;
				}
				else
					StartSelectDirection();
			}
		}
	}

	//-------------------------------------------------------------------------
	private void UpdateSelectDirection()
	{
		if(_select.Update())
		{
			_rotateCell = (Cell)_select.GetTarget();
			// With a fixed direction set, only the copy with the same i and j is accepted.
			if ((_rotateCell != null && _fixedDirection == null) || (_rotateCell != null && _rotateCell.i == _fixedDirection.i && _rotateCell.j == _fixedDirection.j))
			{
				_rotateDirection = GameUtils.GetDirection(_unit.cell.data, _rotateCell.data);
				StartRotateToDirection();
			}
		}
	}

	//-------------------------------------------------------------------------
	private void UpdateRotateToDirection()
	{
		if (!_unit.IsRotate())
		{
			// After the turn finishes, a replayed move or a confirmed rotation ends the logic;
			// otherwise the logic waits for the server.
			if (_prepareFromServerEvent || _rotationConfirmed) {
				RotationEnded();
			}
			else {
				_state = State.WaitingRotationConfirm;
			}
		}
	}

	private void UpdateSplineMove()
	{
		// Progress along the spline as a fraction of its total length; a point a tiny step further
		// on gives the heading.
		float t = _passedSplineDistance / _spline.GetTotalLength();
		_transform.position = _spline.InterpolateConstantSpeed(t);

		RotateTo(_spline.InterpolateConstantSpeed(t + 0.0001f));
	}

	private void StartMove()
	{
		if (_select != null)
			_select.Clear();

		foreach(Cell c in _waypoints)
			c.SetMaterial(Cell.Materials.None);

		_unit.SetHighlightVisible(false);
		SetUnitsStatsVisible(false, false);

		// prepare and start jump
		if (_isJump) {
			// Jumps skip the spline and move in a straight line to the last waypoint.
			StartJump();
			return;
		}

		// prepare and start move
		if (_unit.GetAnimation() != null)
			_unit.GetAnimation().Walk(true);

		SetupSpline(_waypoints);

		_state = State.Move;
	}

	void StartJump()
	{
		_destination = _map.CalculateUnitPosition(_unit, _waypoints[_waypoints.Count - 1]);
		_direction = _destination - _transform.position;
		_distance = _direction.magnitude;
		_direction.Normalize();
		// Speed is set so the jump lasts the jump time: 6 units of distance with a 3-second jump
		// time give 2 per second.
		moveSpeed = _distance / GetJumpTime(_unit);

		if (_unit.GetAnimation() != null)
			_unit.GetAnimation().Jump();
		_unit.Rotate(_destination, true);
		// The jump itself starts when GameLogic sends its Jump event, which OnEvent turns into the
		// Jump state.
		_state = State.WaitingJump;
	}

	//-------------------------------------------------------------------------
	private void StartSelectDirection()
	{
		_state = State.SelectDirection;
		_rotateCell = null;
		_select.Clear();
		// The cell selection is cleared and replaced, so from here on _select holds a direction
		// selection.
		_select = SelectLogicFactory.CreateDirectionSelectLogic();
		_select.Init(_unit);
	}

	private void StartRotateToDirection()
	{
		_state = State.RotateToDirection;

		_select.Clear();

		Quaternion rotation = _unit.transform.rotation;
		Utils.SetDirection(ref rotation, _rotateDirection);
		_unit.Rotate(rotation, true);

		// Only the local player sends a request. A unit that stayed put sends its card now as
		// UseCardAsMove with the cell and direction, while a unit that moved only sets its
		// direction.
		if (!_prepareFromServerEvent)
		{
			if (_didntMoved)
				ServerRequest.UseCardAsMove(_cardIndex, _endCell.i, _endCell.j, _rotateDirection);
			else
				ServerRequest.SetUnitDirection(_rotateDirection);
		}
	}

	//-------------------------------------------------------------------------
	private void RotateTo(Vector3 position)
	{
		if(_unit.IsRotate())
			return;
		
		// Height is flattened so the unit turns only around the vertical axis.
		position.y = _transform.position.y;
		_transform.LookAt(position);
	}

	//-------------------------------------------------------------------------
	private bool NextWaypoint()
	{
		// reset
		_direction = Vector3.zero;
		_destination = Vector3.zero;

		// is end
		if (_waypoints == null || _currentIndex >= _waypoints.Count) {
 			return false;
		}

		// calc
		_destinationCell = _waypoints[_currentIndex];
		// Takes the next waypoint as the target and increments the index, so after the call
		// _currentIndex points past the current destination.
		_destination = _map.CalculateUnitPosition(_unit, _destinationCell);
		_currentIndex++;

		// init
		_direction = _destination - _transform.position;
		_distance = _direction.magnitude;
		_direction.Normalize();

		return true;
	}

	//-------------------------------------------------------------------------
	private bool IsLastWaypoint() {
		// Called after NextWaypoint has moved past the current destination, so this is true while
		// the unit heads for the last waypoint.
		return _waypoints != null && _currentIndex >= _waypoints.Count;
	}

	//-------------------------------------------------------------------------
	private void BuildPath()
	{
		if (_startCell == null || _endCell == null) {
			return;
		}

		_path = PathFinder.FindPath(
						SingletonOneScene<GameLogic>.Instance().GetLevel(),
						_unit.GetServerUnit(),
						_startCell.data,
						_endCell.data,
						_isJump,
						_movePoints
					);

		if (_waypoints == null) {
			_waypoints = new List<Cell>();
		}
		else {
			// The old path goes back to the normal move material, rejoining the shown range,
			// before it is cleared.
			SetWaypointsMaterial(Cell.Materials.MoveNormal);
			_waypoints.Clear();
		}

		if (_path == null)
			return;

		foreach (CellData c in _path) {
			_waypoints.Add(_map.GetCell(c.i, c.j));
		}

		// The path keeps the start cell plus at most _movePoints steps: with 3 move points, a
		// 6-cell path is cut to its first 4 cells.
		if (_waypoints.Count > _movePoints + 1) {
			int index = _movePoints + 1;
			_waypoints.RemoveRange(index, _waypoints.Count - index);
		}

		SetWaypointsMaterial(Cell.Materials.MoveSelected);

		// Index 0 is the start cell, so walking begins at index 1.
		if (_waypoints.Count > 0)
			_currentIndex = 1;
		else
			_currentIndex = 0;
	}

	private void SetWaypointsMaterial(Cell.Materials mat)
	{
		if (_waypoints == null)
			return;

		for (int i = 0; i < _waypoints.Count; ++i)
		{
			Cell c = _waypoints[i];
			// The start cell is left as it is unless it is the only cell. Jumps with the selected
			// material skip the middle cells, so only the landing cell shows.
			if (i != 0) {
				if(!_isJump || mat != Cell.Materials.MoveSelected)
					c.SetMaterial(mat);
			}

			// The last cell shows MoveEnd while the path is selected.
			if (i != 0 && i == _waypoints.Count - 1) {
				if(mat == Cell.Materials.MoveSelected)
					c.SetMaterial(Cell.Materials.MoveEnd);
				else
					c.SetMaterial(mat);
			}

			// A one-cell path shows the selected material, and any other material clears it.
			if (_waypoints.Count == 1) {
				if(mat != Cell.Materials.MoveSelected)
					c.SetMaterial(Cell.Materials.None);
				else
					c.SetMaterial(mat);
			}
		}
	}

	public void SetupSpline(List<Cell> waypoints)
	{
		if (waypoints == null || waypoints.Count == 0)
			return;
		
		_spline.Clear();
		// Control points are the first cell, the midpoint of each step and the last cell: cells at
		// 0, 1 and 2 on a line give points at 0, 0.5, 1.5 and 2.
		_spline.AddPoint(_map.CalculateUnitPosition(_unit, waypoints[0]));
		
		
		for (int i = 0; i < waypoints.Count - 1; i++)
		{
			Vector3 p0 = _map.CalculateUnitPosition(_unit, waypoints[i]);
			Vector3 p1 = _map.CalculateUnitPosition(_unit, waypoints[i + 1]);
			Vector3 direction = p1 - p0;
			float distance01 = direction.magnitude;
			distance01 /= 2f;
			direction.Normalize();
			p0 += direction * distance01;
			_spline.AddPoint(p0);
		}
		
		_spline.AddPoint(_map.CalculateUnitPosition(_unit, waypoints[waypoints.Count - 1]));
		_spline.RecalcTangents();
		
		float plannedPathLength = 0f;
		for (int i = 0; i < waypoints.Count - 1; i++) {
			// The planned length adds the straight distances between cell positions, not the unit
			// positions the spline uses.
			plannedPathLength += Vector3.Distance(waypoints[i].position, waypoints[i + 1].position);
		}

		// recalculate move speed
		moveSpeed = GetMoveSpeed(_unit);
		_splineMoveSpeed = moveSpeed;

		float splineMovementTime = _spline.GetTotalLength() / _splineMoveSpeed;
		float plannedMovementTime = plannedPathLength / moveSpeed;

		// This reduces to plannedPathLength / splineMovementTime, scaling the linear speed so
		// waypoint arrivals finish together with the spline. For example, a planned length of 2, a
		// spline length of 2.2 and a base speed of 3 give about 2.73.
		moveSpeed = plannedPathLength / (plannedMovementTime + (splineMovementTime - plannedMovementTime));
		_passedSplineDistance = 0;
	}

	private static float GetMoveSpeed(Unit unit)
	{
		// Falls back to 3 when there is no unit, no animation, or a non-positive animation speed.
		if (unit == null) return 3.0f;
		UnitAnimation animation = unit.GetAnimation();
		float moveSpeed = animation != null ? animation.moveSpeed : 3.0f;
		return (moveSpeed > 0) ? moveSpeed : 3.0f;
	}

	private static float GetJumpTime(Unit unit)
	{
		// Falls back to 3 seconds in the same cases as GetMoveSpeed.
		if (unit == null) return 3.0f;
		UnitAnimation animation = unit.GetAnimation();
		float jumpTime = animation != null ? animation.jumpTime : 3.0f;
		return (jumpTime > 0) ? jumpTime : 3.0f;
	}
}
