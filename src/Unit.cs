/*
 * Presents a server-side unit in the scene. SetUnit attaches a ServerUnit, registers this
 * component as its listener, and places and turns the transform to the unit's stored cell and
 * direction. Most card, equipment, effort, rage and status calls pass through to that ServerUnit,
 * refreshing the HUD where the hand changes. Server callbacks (damage, heal, death, revive, stat
 * changes) are turned into health, animation, HUD and floating-text updates. Update drives
 * animated turning through SmoothMovement, and LateUpdate lays the shadow, highlight and
 * main-target effect onto the cell under the unit. SetUnit relies on components cached in Awake,
 * and _health is used there without a null check.
 */
using UnityEngine;
using System.Collections.Generic;

using SelroVan;
using SelroVan.GameData;
using ServerUnit = SelroVan.ServerUnit;
using Debug = UnityEngine.Debug;

using TurnType = UnitAnimation.TurnType;


/// <summary>
/// Awake registers this component as the UnitAnimation listener, and SetUnit registers it as the
/// ServerUnit listener, so callbacks from both arrive here.
/// </summary>
[RequireComponent(typeof(UnitParams))]
public class Unit : QuestObjects.QuestObject, UnitAnimation.IListener, ServerUnit.UnitEventsListener
{
	#region Inspector Fields

	public int prefabId;
	/// <summary>
	/// Read by IsMovable only while no ServerUnit is set; Barrel means immovable.
	/// </summary>
	public ServerUnit.UnitType type;
	/// <summary>
	/// Overwritten from the server unit in SetUnit; IsEnemy and SetupInitialWeapons test it with
	/// GameLogic.IsOurTeam.
	/// </summary>
	public int team;
	
	#endregion

	#region Public Fields

	/// <summary>
	/// When false, OnDamageReceived skips the hit animation and OnDeath skips the death animation,
	/// while health, events and the dead flag still update.
	/// </summary>
	[HideInInspector] public bool autoTakeDamage = true;
	
	#endregion

	#region Internal Fields
	/// <summary>
	/// Set by SetUnit. Many members dereference it without a null check, so they must not be called
	/// before SetUnit.
	/// </summary>
	private ServerUnit _unit;
	private Cell _cell;

	/// <summary>
	/// Dirty hack to access visibility parameter
	/// </summary>
	[HideInInspector]
	public int visibilityRange;
	
	#region Components

	private Health _health;
	private UnitAnimation _animation;
	private WeaponHolder _weaponHolder;
	private UnitHUD _hud;
	private UnitColliders _colliders;
	private UnitAccessories _accessories;
	/// <summary>
	/// Created in Awake only for movable units; the Vector3 overload of Rotate returns early while
	/// it is null.
	/// </summary>
	private SmoothMovement _rotator;
	private UnitXRayController _xRayController;

	#endregion

	#region Animation Vars

	/// <summary>
	/// True while the rotator is interpolating; Update clears it when the rotator reports
	/// completion.
	/// </summary>
	private bool _isRotate;
	/// <summary>
	/// Set by OnDeath and cleared by OnRevived; it gates hit animations and TakeDamage events.
	/// </summary>
	private bool _isDead;
	/// <summary>
	/// Becomes true on the first AddCards; until then GetHandSize estimates from the deck.
	/// </summary>
	private bool _isHandInitialized;
	private GameObject _shadowPlane;
	
	#endregion

	#region Custom Materials

	public GameObject allyHead;
	public GameObject enemyHead;

	#endregion

	#region main target effect
	
	private GameObject _mainTargetEffect;
	/// <summary>
	/// Chest height minus effect height, measured in SetMainTargetEffect; LateUpdate keeps the
	/// effect this far below the chest.
	/// </summary>
	private float _mainTargetEffectOffset;
	
	#endregion
	
	#endregion

	#region Properties

	public int movePoints
	{
		get { return _unit.movePoints; }
	}

	public int deathCard
	{
		// 0 when the unit has no death card.
		get { return _unit.deathCard != null ? _unit.deathCard.id : 0; }
	}

	public int defencePoints
	{
		get { return _unit != null ? _unit.defencePoints : 0; }
	}

	public int id
	{
		get { return _unit.id; }
	}

	public Cell cell
	{
		get { return _cell; }
	}

	public int deckId
	{
		get { return _unit != null ? _unit.deckId : 0; }
	}

	public int size
	{
		// Falls back to 1 before SetUnit.
		get { return _unit != null ? _unit.size : 1; }
	}

	#endregion

	#region Mono

	/// <summary>
	/// Runs before SetUnit, so IsMovable here decides only from the inspector type: a Barrel gets
	/// no rotator.
	/// </summary>
	private void Awake()
	{
		_health = GetComponent<Health>();
		_animation = GetComponent<UnitAnimation>();

		if (_animation != null)
		{
			_animation.SetListener(this);
		}

		_weaponHolder = GetComponent<WeaponHolder>();
		if (_weaponHolder != null)
		{
			_weaponHolder.SetOwner(this);
		}

		_hud = GetComponent<UnitHUD>();
		_colliders = GetComponent<UnitColliders>();
		_accessories = GetComponent<UnitAccessories>();
		_xRayController = GetComponent<UnitXRayController>();

		if (IsMovable())
		{
			_rotator = new SmoothMovement();
			_rotator.SetUseSmooth(false);
		}

		// Looks for a child named exactly "Shadow"; null disables shadow alignment in LateUpdate.
		Transform shadowTransform = transform.FindChild("Shadow");
		_shadowPlane = shadowTransform == null ? null : shadowTransform.gameObject;

		// Starts unmarked as current, with the highlight hidden.
		SetIsCurrentUnit(false);
	}

	private void Start()
	{
		// Disabling the component stops Update and LateUpdate for immovable units. PrepareForTurn
		// re-enables it, and Update then turns itself off again.
		enabled = IsMovable();
	}

	public void Update()
	{
		if (!IsMovable())
		{
			enabled = false;
			return;
		}

		if (_rotator != null && _isRotate)
		{
			// The rotator's return value becomes the still-rotating flag; the first false ends the
			// turn.
			_isRotate = _rotator.Update();
			
			if (!_isRotate)
			{
				// Resets the direction so a CLOCKWISE set for a back turn in Rotate does not carry
				// into the next rotation.
				_rotator.SetRotateDirection(SmoothMovement.RotateDirection.SHORTEST);

				if (_animation != null)
				{
					_animation.EndTurn();
				}
			}
		}
	}

	public void LateUpdate()
	{
		// Skips the map lookup when there is neither a shadow nor a highlight to align.
		if(_shadowPlane == null && (_hud == null || _hud.highlight == null))
			return;
		
		if (SingletonOneScene<GameLogic>.Instance() == null) return;

		CellMap map = SingletonOneScene<GameLogic>.Instance().Map();
		if (map == null) return;

		// The cell is found again each frame from the root transform's position, so alignment
		// follows the unit while it moves.
		Cell unitCell = map.FindCell(GetTransform().position);
		if (unitCell == null) return;

		if (_shadowPlane != null)
			_shadowPlane.transform.rotation = unitCell.transform.rotation;

		if (_hud != null && _hud.highlight != null)
		{
			// For example, a highlight at yaw 90 on a tilted cell ends up tilted with the cell and
			// still turned 90 degrees about its new up axis.
			GameObject hightlight = _hud.highlight;
			Vector3 eulerAngles = hightlight.transform.eulerAngles;
			//get correct rotation to be on floor
			hightlight.transform.rotation= unitCell.transform.rotation;
			//transform rotation by and Y
			hightlight.transform.RotateAround(hightlight.transform.position, hightlight.transform.up, eulerAngles.y);
		}
		
		// Only the Y coordinate follows the chest; X and Z of the effect stay where they were
		// placed.
		if(_mainTargetEffect != null 
		   && _animation != null
		   && _animation.chestPoint != null)
		{
			Vector3 newPos = _animation.chestPoint.transform.position;
			newPos.y -= _mainTargetEffectOffset;
			Vector3 effectPos = _mainTargetEffect.transform.position;
			effectPos.y = newPos.y;
			_mainTargetEffect.transform.position = effectPos;
		}
	}

	#endregion

	#region Unit

	public void ApplyUserConfig(AccountData.MateConfig config)
	{
		_unit.ApplyUserConfig(config);
	}

	/// <summary>
	/// Order matters. The listener and health come first, then the cell and the snapped facing,
	/// then the HUD, then equipped weapons, and last the deck-based fallback weapons.
	/// </summary>
	public void SetUnit(ServerUnit unit)
	{
		_unit = unit;
		_unit.SetListener(this);

		_health.SetHealth(unit.maxHealth, unit.health);
		SendHealthToAnimation();
		
		team = unit.team;
		questObjectId = unit.questObjectId;
		
		CellData startCellData = unit.GetCell();
		if (startCellData != null)
		{
			// Looks up the scene cell by the data's i and j indices. SetCell writes it back to the
			// server unit and moves the transform.
			Cell startCell = SingletonOneScene<GameLogic>.Instance().Map().GetCell(startCellData.i, startCellData.j);
			SetCell(startCell);
		}


		Quaternion dir = Quaternion.identity;
		Utils.SetDirection(ref dir, GetDirection());
		// Force snaps the transform even when an animation exists, so no turn animation plays on
		// setup.
		Rotate(dir, false, true);

		if (_hud != null)
		{
			_hud.UpdateAll();
		}

		// Do initial weapon setup
		ServerUnit.EquipmentSlot[] equipments = GetEquipment();
		// Only slots holding a card with weapon data reach the holder. The flag is whether
		// FindIndex locates this slot at index 0, matching EquipWeapon's equipSlotId == 0.
		foreach (ServerUnit.EquipmentSlot equipSlot in equipments)
		{
			var curEquipSlot = equipSlot;
			if (!equipSlot.HasCard()) continue;

			if (_weaponHolder != null && equipSlot.card.weapon != null)
			{
				_weaponHolder.EquipWeapon(equipSlot.card, System.Array.FindIndex(equipments, obj => (object)obj == (object)curEquipSlot) == 0);
			}
		}
		// Adds deck weapons only when nothing above gave the holder a weapon.
		SetupInitialWeapons();
	}

	/// <summary>
	/// A null cell clears the server unit's cell data and leaves the transform where it is.
	/// </summary>
	public void SetCell(Cell cell)
	{
		_cell = cell;
		if (_unit != null)
		{
			_unit.SetCell(cell == null ? null : cell.data);
		}

		if (_cell != null)
		{
			transform.position = SingletonOneScene<GameLogic>.Instance().Map().CalculateUnitPosition(this, _cell);
		}
	}

	public Transform GetTransform()
	{
		// Rotation and cell lookups act on the parent when there is one, so the whole hierarchy
		// turns together.
		return transform.parent == null ? transform : transform.parent;
	}

	public UnitAnimation GetAnimation()
	{
		return _animation;
	}

	public Transform GetHitPoint()
	{
		return GetAnimation() != null ? GetAnimation().hitPoint : null;
	}

	public Transform GetChestPoint()
	{
		return GetAnimation() != null ? GetAnimation().chestPoint : null;
	}

	#endregion

	#region Allies

	/// <summary>
	/// True shows the enemy head and hides the ally head; false does the reverse. Either object may
	/// be missing.
	/// </summary>
	public void EnableEnemyHead(bool val)
	{
		if (allyHead != null)
		{
			allyHead.SetActive(!val);
		}

		if (enemyHead != null)
		{
			enemyHead.SetActive(val);
		}
	}

	#endregion

	#region Action

	/// <summary>
	/// Re-enables the component so Update can drive rotation during the turn.
	/// </summary>
	public void PrepareForTurn()
	{
		_unit.PrepareForTurn();

		enabled = true;
	}

	/// <summary>
	/// For living AI-controlled or enemy units, a popup is shown and a 0.6-second timer action is
	/// queued before the server unit ends its turn.
	/// </summary>
	public void EndTurn()
	{
		if (GetHealth() != null)
		{
			if ((IsControllerByAi() || IsEnemy()) && !_isDead)
			{
				Health health = GetHealth();
				// Key choice: with 2 actions left the key is skip_turn; with 0 left and no cards
				// used it is drop_cards; any other case keeps end_turn.
				string localisationKey = "unit_popup_end_turn";
				if (GetActionsLeft() > 0)
					localisationKey = "unit_popup_skip_turn";
				else if (GetActionsLeft() == 0 && !HasUsedCards())
					localisationKey = "unit_popup_drop_cards";
				
				health.SpawnText(LocalizationUtils.LocalizeText(localisationKey));

				SingletonOneScene<GameLogic>.Instance()
					.GetLogicProcessor()
					.AddGameAction(new TimerGameAction(0.6f), 0);
			}
		}

		_unit.EndTurn();
	}

	#endregion

	#region Cards

	public CardData GetCardFromHand(int cardIndex)
	{
		return _unit.GetCard(cardIndex);
	}

	public CardData GetCardFromEquipment(int equipmentSlot)
	{
		return _unit.GetCardFromEquipment(equipmentSlot);
	}
	
	public bool IsEquiped(CardData card)
	{
		return _unit.IsEquiped(card);
	}

	public bool CanUseCards()
	{
		return _unit.CanUseCards();
	}

	/// <summary>
	/// Marks the hand as known so GetHandSize switches from the deck estimate to the real count.
	/// </summary>
	public void AddCards(int[] cards)
	{
		_unit.AddCards(cards);
		_isHandInitialized = true;
		
		if (_hud != null)
		{
			_hud.UpdateCards();
		}
	}

	public void CardUsed(int cardIndex, int action)
	{
		_unit.CardUsed(cardIndex, action);

		if (_hud != null)
		{
			_hud.UpdateCards();
		}
	}

	#endregion
	
	#region Weapon
	
	public void UseWeapon(CardData card)
	{
		if (_weaponHolder != null)
		{
			_weaponHolder.UseWeapon(card);
		}
		else
		{
			Debug.LogError("WeaponHolder is null unit: " + name);
		}
	}

	public void EndUseWeapon()
	{
		if (_weaponHolder != null)
		{
			_weaponHolder.EndUseWeapon();
		}
		else
		{
			Debug.LogError("WeaponHolder is null unit: " + name);
		}
	}

	public Weapon GetWeapon()
	{
		return _weaponHolder == null ? null : _weaponHolder.GetUsedWeapon();
	}

	public WeaponHolder GetWeaponHolder()
	{
		return _weaponHolder;
	}

	#endregion

	#region Hand

	public List<CardData> GetHand()
	{
		return _unit.GetHand();
	}

	/// <summary>
	/// Before the first AddCards, a deck of 4 cards gives 4 and a deck of 10 gives 6. A deckId of 0
	/// or below gives 6.
	/// </summary>
	public int GetHandSize()
	{
		if (_isHandInitialized)
			return GetHand().Count;

		if (deckId > 0)
		{
			var deck = SelroVan.GameData.DecksDB.Get(deckId);
			if (deck.cards.Length < 6)
				return deck.cards.Length;
		}
		return 6;
	}

	#endregion

	#region Equipment

	public ServerUnit.EquipmentSlot[] GetEquipment()
	{
		return _unit.GetEquipment();
	}

	/// <summary>
	/// Updates the server state first, then the visual weapon in the holder.
	/// </summary>
	public void Equip(CardData card, int equipSlotId)
	{
		_unit.Equip(card, equipSlotId);
		EquipWeapon(card, equipSlotId);
	}

	public void EquipWeapon(CardData card, int equipSlotId)
	{
		// Cards without weapon data are ignored, and slot 0 passes true to the holder.
		if (_weaponHolder != null && card != null && card.weapon != null)
		{
			_weaponHolder.EquipWeapon(card, equipSlotId == 0);
		}
	}

	/// <summary>
	/// An occupied target slot always needs clearing. Otherwise only a two-handed card can need it,
	/// and only when every other slot is busy. For example, with slot 0 empty and slot 1 busy, a
	/// two-handed card aimed at slot 0 gives true.
	/// </summary>
	public bool NeedRemoveEquippedCardsToEquip(CardData card, int equipSlotId)
	{
		var equipments = GetEquipment();
		if (equipments[equipSlotId].HasCard()) return true;

		var emptySlots = false;
		if (card.handType == CardData.HandType.TwoHanded)
		{
			emptySlots = true;
			for(int i = 0; i < equipments.Length; ++i)
			{
				if (i == equipSlotId) continue;
				if (!equipments[i].IsBusy())
				{
					emptySlots = false;
					break;
				}
			}
		}

		return emptySlots;
	}

	public bool CanEquip(CardData card, int equipSlotId)
	{
		return _unit.CanEquip(card, equipSlotId);
	}

	public bool CanEquipWithReplace(CardData card, int equipSlotId)
	{
		return _unit.CanEquipWithReplace(card, equipSlotId);
	}

	public void Reload(CardData card, int equipSlotId)
	{
		_unit.Reload(card, equipSlotId);

		ReloadWeaponMessage(card, equipSlotId);
	}

	public bool CanReload(CardData card, int equipSlotId)
	{
		return _unit.CanReload(card, equipSlotId);
	}

	public void ReloadWeaponMessage(CardData card, int equipSlotId)
	{
	}

	#endregion

	#region Health

	public bool IsDead()
	{
		return _isDead;
	}

	public Health GetHealth()
	{
		return _health;
	}

	#endregion

	#region HUD

	public UnitHUD GetHUD()
	{
		return _hud;
	}

	#endregion

	#region Animation

	/// <summary>
	/// Snaps to the server unit's stored direction without animation.
	/// </summary>
	public void RotateByCurrentDirection()
	{
		Quaternion dir = Quaternion.identity;
		Utils.SetDirection(ref dir, GetDirection());
		Rotate(dir, false, true);
	}

	public void Rotate(Transform trans, bool withAnim, bool force = false)
	{
		if (trans == null) return;

		Rotate(trans.position, withAnim, force);
	}

	/// <summary>
	/// Aims from the held weapon's transform when there is one, otherwise from the root transform.
	/// </summary>
	public void Rotate(Vector3 position, bool withAnim, bool force = false)
	{
		if (!IsMovable() || _rotator == null) return;
		
		Quaternion rot = Quaternion.identity;
		rot = CalculateDreadnoughtRotation(position);

		Rotate(rot, withAnim, force);
	}

	public void Rotate(Quaternion rotation, bool withAnim, bool force = false)
	{
		// A forced rotation, or a unit without animation, snaps the transform and leaves _isRotate
		// and the rotator untouched.
		if (force || _animation == null)
		{
			GetTransform().rotation = rotation;
			return;
		}

		Transform trans = GetTransform();
		TurnType type;
		float animTime = _animation.rotateTime;
		// Anything within 10 degrees of the current facing counts as no real turn. For example, a
		// target 8 degrees off gets no turn animation.
		bool isRotate = Vector3.Angle(trans.forward, rotation * Vector3.forward) > 10;

		if (withAnim && _animation != null && isRotate)
		{
			// The animation supplies the turn type and its duration, replacing the default
			// rotateTime.
			_animation.GetTurnTypeAndTime(trans.rotation, rotation, out type, out animTime);
			_animation.Turn(type);
			
			if(type == TurnType.Back)
			{
				//For back 180 gegrees turn smooth movement has to get direction = clockwise
				_rotator.SetRotateDirection(SmoothMovement.RotateDirection.CLOCKWISE);
			}
		}

		// With rotateTime 0.5, a small animated correction takes 0.1 seconds.
		if (withAnim && !isRotate)
		{
			animTime *= 0.2f;
		}

		// Current position and target rotation are passed so only the rotation changes; Update
		// then advances it each frame.
		_rotator.Prepare(
			trans,
			trans.position,
			rotation,
			animTime,
			false,
			true
			);
		_isRotate = true;
	}

	public bool IsRotate()
	{
		return _isRotate;
	}

	#endregion

	#region Death

	/// <summary>
	/// Plays hit and then death with no damaging weapon, and leaves _isDead unchanged.
	/// </summary>
	public void ForceDeathAnim()
	{
		UnitAnimation animation = GetAnimation();
		if (animation == null) return;

		animation.SetDamageWeapon(null);
		animation.TakeDamage();
		animation.Death();
	}

	#endregion

	#region Highlight

	/// <summary>
	/// For example, chest at y 1.4 and effect at y 0.1 give an offset of 1.3, so LateUpdate keeps
	/// the effect at chest height minus 1.3.
	/// </summary>
	public void SetMainTargetEffect(GameObject effect)
	{
		_mainTargetEffect = effect;
		_mainTargetEffectOffset = 0f;
		if(_animation != null
		   && _animation.chestPoint != null)
			_mainTargetEffectOffset = _animation.chestPoint.position.y - _mainTargetEffect.transform.position.y;
	}
	
	public void SetHighlightVisible(bool visible)
	{
		if (_hud != null)
		{
			_hud.SetHighlightVisible(visible);
		}
	}

	public bool IsHighlightVisible()
	{
		// Visible means the highlight's renderer is enabled.
		return  _hud != null && _hud.highlight != null && _hud.highlight.renderer.enabled;
	}

	#endregion

	#region Selection

	/// <summary>
	/// The current unit is also highlighted, and deselecting hides the highlight.
	/// </summary>
	public void SetIsCurrentUnit(bool val)
	{
		if (_hud == null) return;

		_hud.SetIsCurrentUnit(val);
		_hud.SetHighlightVisible(val);
	}

	#endregion

	#region Actions

	public bool HasUsedCards()
	{
		return _unit.HasUsedCards();
	}

	public bool IsAfterDeath()
	{
		// True only after OnDeath and once the animation reports it has passed death.
		return _isDead && _animation != null && _animation.IsAfterDeath();
	}

	/// <summary>
	/// Remaining actions come from ServerUnit.GetActionsCount, while GetActionsCount here returns
	/// the per-turn total.
	/// </summary>
	public int GetActionsLeft()
	{
		return _unit.GetActionsCount();
	}

	public int GetActionsCount()
	{
		return _unit.GetActionsPerTurn();
	}

	public void DropCardFromHand(int cardIndex)
	{
		_unit.DropCardFromHand(cardIndex);
		
		if (_hud != null)
		{
			_hud.UpdateCards();
		}
	}

	public bool CanDropCards()
	{
		return _unit.CanDropCards();
	}

	public void DropCards(int[] cardsToDrop)
	{
		_unit.DropCards(cardsToDrop);
		if (_hud != null)
		{
			_hud.UpdateCards();
		}
	}

	#endregion

	#region Effort

	public void AddEffort(int effort)
	{
		_unit.AddEffort(effort);
	}

	public int GetEffort()
	{
		return _unit.GetEffort();
	}

	public void DecreaseEffort(int value)
	{
		_unit.DecreaseEffort(value);
	}

	#endregion

	#region Helpers

	public bool IsMovable()
	{
		// Once a ServerUnit is set, it decides; before that, every type except Barrel counts as
		// movable.
		return _unit != null ? _unit.IsMovable() : type != ServerUnit.UnitType.Barrel;
	}

	public bool CanInteractWithAI()
	{
		return _unit != null && _unit.CanInteractWithAI();
	}
	
	public bool IsMainHero()
	{
		return _unit != null && _unit.IsMainHero();
	}

	public bool IsUsingWeapon()
	{
		return _unit != null && _unit.IsUsingWeapon();
	}

	public bool IsControllerByAi()
	{
		return _unit != null && _unit.IsControllerByAi();
	}

	public bool IsEnemy()
	{
		// False when no GameLogic exists in the scene.
		return SingletonOneScene<GameLogic>.IsExists() && !SingletonOneScene<GameLogic>.Instance().IsOurTeam(team);
	}

	public bool IsSupportXRay()
	{
		return _xRayController != null;
	}
	
	public ServerUnit.Direction GetDirection()
	{
		return _unit.direction;
	}

	public ServerUnit GetServerUnit()
	{
		return _unit;
	}

	public void SetDirection(ServerUnit.Direction direction)
	{
		_unit.SetDirection(direction);
	}

	#endregion

	#region Rage

	public bool IsRageFull()
	{
		return _unit != null && _unit.IsRageFull();
	}

	public void ResetRage()
	{
		if (_unit != null)
		{
			_unit.ResetRage();
		}
	}

	public float GetRagePercent()
	{
		return _unit == null ? 0f : _unit.GetRagePercent();
	}

	#endregion

	#region Statuses

	public void RemoveStatus(int statusId)
	{
		if (_unit != null)
		{
			_unit.RemoveStatus(statusId);
		}
	}

	#endregion

	#region Blood

	public void GenerateBloodSplatters(Unit unit)
	{
		if (_colliders == null || unit == null) return;
	}

	#endregion

	#region Mono

	void OnTriggerEnter(Collider collider)
	{
		if (collider.CompareTag("WeaponCollider"))
		{
			SingletonOneScene<GameLogic>.Instance().SendEvent(GameLogic.Events.HitColliderInUnit, this);
		}
	}

	#endregion

	/// <summary>
	/// Returns early if there is no holder or it already holds a weapon, so equipment from SetUnit
	/// takes priority.
	/// </summary>
	private void SetupInitialWeapons()
	{
		if (_weaponHolder == null)
		{
			return;
		}

		if (_weaponHolder.HasWeapon())
		{
			return;
		}


		CardData[] deck;
		// With deckId -1, an opposing PvP unit uses the opponent's card ids resolved through
		// CardsDB; any other unit uses the account's active deck.
		if (deckId == -1)
		{
			if (ServerRequest.isPvp && SingletonOneScene<GameLogic>.IsExists() && !SingletonOneScene<GameLogic>.Instance().IsOurTeam(team))
			{
				Debug.LogWarning("SetupInitialWeapons for enemy hero. ServerRequest.opponentData=" + ServerRequest.opponentData);
				var cids = ServerRequest.opponentData.deck;
				deck = new CardData[cids.Length];
				for (int j = 0; j < cids.Length; j++)
				{
					deck[j] = SelroVan.GameData.CardsDB.Get(cids[j]);
				}
			}
			else
			{
				deck = ServerRequest.account.GetActiveDeck().ToCardsList();
			}
		}
		else if (SingletonOneScene<LobbyLogic>.IsExists() && _unit != null && _unit.GetDeck() != null && _unit.GetDeck().Count > 0)
		{
			deck = _unit.GetDeck().ToArray();
		}
		else
		{
			deck = DecksDB.Get(deckId).cards;
		}

		List<CardData> twoHandedWeapons = new List<CardData>();
		List<CardData> rangeWeapons = new List<CardData>();
		List<CardData> meleeWeapons = new List<CardData>();

		// A card is two-handed when its Weapon has that hand type, otherwise it is grouped by
		// attack range. A card with any other range goes into no group.
		foreach (CardData deckCard in deck)
		{
			if (!deckCard.IsWeapon() || deckCard.weapon == null) continue;

			Weapon weapon = SingletonOneScene<WeaponManager>.Instance().GetWeapon(deckCard);
			if (weapon != null && weapon.handType == Weapon.Hand.TwoHanded)
			{
				twoHandedWeapons.Add(deckCard);
				continue;
			}

			if (deckCard.weapon.attackRange == WeaponData.AttackRange.Ranged)
			{
				rangeWeapons.Add(deckCard);  
			}

			if (deckCard.weapon.attackRange == WeaponData.AttackRange.Melee)
			{
				meleeWeapons.Add(deckCard);  
			}
		}

		CardData twoHandedWeapon = FindBestInitialWeapon(twoHandedWeapons);
		CardData rangeWeapon = FindBestInitialWeapon(rangeWeapons);
		CardData meleeWeapon = FindBestInitialWeapon(meleeWeapons);
		
		// Random.Range(0, 100) returns 0 to 99, so the roll passes for 51 to 99. A missing ranged
		// or melee weapon forces the two-handed choice.
		bool equipTwoHanded = Random.Range(0, 100) > 50 || rangeWeapon == null || meleeWeapon == null; // если есть двухручное, то у юнита будет одна 50%
		bool rightHand = Random.Range(0, 100) > 50;

		WeaponHolder holder = GetWeaponHolder();
		// With both one-handed kinds, melee gets the random flag and ranged the opposite one. A
		// single kind, or a two-handed weapon, gets false.
		if (twoHandedWeapon != null && equipTwoHanded)
		{
			holder.EquipWeapon(twoHandedWeapon, false);
		}
		else if (rangeWeapon != null && meleeWeapon != null)
		{
			holder.EquipWeapon(meleeWeapon, rightHand);
			holder.EquipWeapon(rangeWeapon, !rightHand);
		}
		else if (rangeWeapon != null)
		{
			holder.EquipWeapon(rangeWeapon, false);
		}
		else if (meleeWeapon != null)
		{
			holder.EquipWeapon(meleeWeapon, false);
		}
	}

	/// <summary>
	/// Sorts a copy in descending order by rarity, then level, keeps the top two and picks one at
	/// random. For example, rarities 1, 3, 3 and 2 leave the two rarity-3 cards, each picked with
	/// 50% chance.
	/// </summary>
	private CardData FindBestInitialWeapon(List<CardData> cards)
	{
		if (cards == null || cards.Count == 0)
		{
			return null;
		}

		List<CardData> weaponsByPriority = new List<CardData>();
		weaponsByPriority.AddRange(cards);
		weaponsByPriority.Sort((CardData firstCard, CardData secondCard) =>
		{
			var rarityCompare = firstCard.rarity.CompareTo(secondCard.rarity);
			if (rarityCompare == 0)
				rarityCompare = firstCard.level.CompareTo(secondCard.level);
			return -rarityCompare;
		});

		if (weaponsByPriority.Count > 2)
		{
			weaponsByPriority.RemoveRange(2, cards.Count - 2);
		}

		// Random.Range with int bounds excludes the maximum, so the index stays inside the list.
		return weaponsByPriority[Random.Range(0, weaponsByPriority.Count)];
	}

	private bool IsDreadnought()
	{
		return GetAnimation() != null && GetAnimation().unitType == UnitAnimation.UnitType.ChaosDreadnought;
	}

	private Quaternion CalculateDreadnoughtRotation(Vector3 position)
	{
		Quaternion rotation = Quaternion.identity;

		Weapon weapon = GetWeapon();
		if (weapon != null)
		{
			rotation = Utils.GetRotation(weapon.transform, position); 
		}
		else
		{
			rotation = Utils.GetRotation(GetTransform(), position); 
		}

		return rotation;
	}

	/// <summary>
	/// Floating numbers for defence, effort, action points and cards appear only while the server
	/// unit flags the change as coming from an action.
	/// </summary>
	private bool IsChangeFromAction()
	{
		return _unit != null && _unit.isChangeFromAction;
	}

	private void AddToDamageTextSpawner(DamageTextSpawner.SpawnText text)
	{
		if (GetHealth() != null)
		{
			GetHealth().AddToDamageSpawner(text);
		}
	}

	private void SendHealthToAnimation()
	{
		if (_animation != null && _unit != null)
		{
			_animation.SetHealthPercent(_unit.healthPercent);
		}
	}

	#region Events

	/// <summary>
	/// Reactivates the object first. A living animated unit gets the weapon, hit side and x-ray
	/// data, and it plays a hit when autoTakeDamage is set and the weapon is null or has an
	/// animation damage type.
	/// </summary>
	public void OnDamageReceived(int damage, ServerUnit user, CardData card)
	{
		gameObject.SetActive(true);
		if (!_isDead && _animation != null)
		{
			Weapon weapon = SingletonOneScene<WeaponManager>.Instance().GetWeapon(card);
			_animation.SetDamageWeapon(weapon);

			Unit damageSender = null;
			if (user != null)
			{
				damageSender = SingletonOneScene<GameLogic>.Instance().FindUnit(user.id);
				_animation.SetDamageSide(damageSender);
			}

			if (_xRayController != null)
			{
				_xRayController.SetDamagerAndWeapon(damageSender, weapon);
			}

			if (autoTakeDamage)
			if (weapon == null || weapon.HasAnimationDamageType())
			{
				_animation.TakeDamage();
			}
		}

		// The TakeDamage event fires only for units alive when the hit arrives.
		if (!_isDead)
		{
			SingletonOneScene<GameLogic>.Instance().SendEvent(GameLogic.Events.TakeDamage, this);
		}

		if (_health != null)
		{
			// Health drops only when the server unit is targetable, but the health percent is
			// still sent to the animation afterwards.
			if(_unit.IsTargetable())
			_health.Damage(damage, user, card);
		}

		SendHealthToAnimation();

		if (user != null)
		{
			GenerateBloodSplatters(SingletonOneScene<GameLogic>.Instance().FindUnit(user.id));
		}
	}
	
	public void OnHealReceived(int hp, ServerUnit user, CardData card)
	{
		if (_health != null)
		{
		    _health.Heal(hp);
			SendHealthToAnimation();
		}
	}

	/// <summary>
	/// The dead flag is set before the death animation. Blood splatters on the colliders are
	/// removed and analytics is notified.
	/// </summary>
	public void OnDeath()
	{
		_isDead = true;

		if (_animation != null && autoTakeDamage)
		{
			_animation.Death();
		}
		
		if(_colliders != null)
		{
		    SkinnedBloodSplatters.Instance().RemoveBloodSplatters(_colliders);
		}

		SingletonCrossScene<AnalyticsHelper>.Instance().OnUnitDied(this);
	}

	/// <summary>
	/// Clears the dead flag, resets the animation and restores health for reuse.
	/// </summary>
	public void OnRevived()
	{
		_isDead = false;

		if (_animation != null)
		{
			_animation.Reset();
		}

		if (_health != null)
		{
			_health.Restore();
		}
	}

	public void OnDefenceChange(int defencePonits)
	{
		if (IsChangeFromAction())
		{
			AddToDamageTextSpawner(new DamageTextSpawner.SpawnText(DamageTextSpawner.SpawnText.IconType.Defence, defencePonits));			
		}

		if (_hud != null)
		{
			_hud.UpdateDefence();
		}
	}

	public void OnEffortChanged(int value)
	{
		if (_hud != null)
		{
			_hud.UpdateEffort();
		}

		if (IsChangeFromAction())
		{
			AddToDamageTextSpawner(new DamageTextSpawner.SpawnText(DamageTextSpawner.SpawnText.IconType.Effort, value));
		}
	}

	public void OnActionPointsChanged(int value)
	{
		if (IsChangeFromAction())
		{
			AddToDamageTextSpawner(new DamageTextSpawner.SpawnText(DamageTextSpawner.SpawnText.IconType.ActionPoint, value));
		}
	}

	public void OnHandChanged(int value)
	{
		if (IsChangeFromAction())
		{
			AddToDamageTextSpawner(new DamageTextSpawner.SpawnText(DamageTextSpawner.SpawnText.IconType.Cards, value));
		}
	}
	
	public void AccessoryAdded(int accesoryIndex)
	{
		// The index is cast directly to the accessory enum.
		UnitAccessories.Type accesoryType = (UnitAccessories.Type)accesoryIndex;
		if (_accessories != null)
		{
			_accessories.EquipAccessory(accesoryType);
		}
	}

	public void OnRageChanged(float ragePercent)
	{
		SingletonOneScene<GameLogic>.Instance().UpdateRageProgress(this);
	}

	/// <summary>
	/// Copies health straight from the server unit without damage text, then refreshes the HUD and
	/// the rage bar.
	/// </summary>
	public void OnSetStats()
	{
		if (GetHealth() != null && _unit != null)
		{
			GetHealth().health = _unit.health;
		}

		if (_hud != null)
		{
			_hud.UpdateAll();
		}

		SingletonOneScene<GameLogic>.Instance().UpdateRageProgress(this);
	}

	/// <summary>
	/// Turns off every Projector under the unit and hides the shadow plane.
	/// </summary>
	public void OnStartDisappear()
	{
		Projector[] projectors = GetComponentsInChildren<Projector>();
		foreach (Projector projector in projectors)
		{
			projector.enabled = false;
		}

		if (_shadowPlane != null)
		{
			_shadowPlane.SetActive(false);
		}
	}

	public void OnStartXRay()
	{
		if (IsSupportXRay())
		{
			_xRayController.StartXRay();
		}
	}

	#endregion
}
