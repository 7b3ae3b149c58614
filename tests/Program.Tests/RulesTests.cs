using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SelroVan;
using SelroVan.Areas;
using SelroVan.Buffs;
using SelroVan.Events;
using SelroVan.GameData;
using SelroVan.GameOperations;
using SelroVan.PathFind;
using SelroVan.QuestEvents;
using SelroVan.Triggers;
using Xunit;

// Issue 4: the rules the battle jobs rest on, played on the shipped mission 1_01_jungle (8x8 open map; hero and two
// mates of team 0 at (2,0), (3,0), (4,0); cultists 101 of team 1 at (2,6) and (5,6), gunner 102 at (4,7)), with the
// few test cards each rule needs added through the tables' own AddItem. Every shot has accuracy 100 (a roll of 0..99
// never misses) unless a case says otherwise.
public class RulesTests : GameTest, IDisposable
{
	class Player : AbstractUser
	{
		public AccountData account;
		public override AccountData GetAccountData() { return account; }
		public override bool IsAi() { return account == null; }
		public override void SendServerEvent(AbstractEvent e) { }
	}

	static readonly FieldInfo Loaded = typeof(GameDataManager).GetField("_loaded", BindingFlags.NonPublic | BindingFlags.Static);
	readonly ServerGameLogic _logic;
	readonly LevelData _level;
	readonly ServerUnit _hero, _cultist, _other, _gunner;

	public RulesTests()
	{
		Loaded.SetValue(null, false);
		GameDataManager.CheckDataIsLoaded();
		new WeaponsVisualDB().AddItem(new ValuesMap { { "id", 9 }, { "attack_range", 2 }, { "damage_type", 1 }, { "tags", 0 }, { "ammo_type", 1 },
			{ "attacks", 3 }, { "base_color_id", 1 }, { "contour_color_id", 1 }, { "metal_color_id", 1 }, { "accessories", 0 } });
		Constants.IS_OFFLINE_BUILD = true;
		ServerRequest.isPvp = false;
		MissionData mission = MissionsDB.Get(2);
		_logic = new ServerGameLogic(mission);
		_logic.RegisterUser(new Player { account = Utils.LoadAccount() }, true);
		_logic.RegisterUser(new Player(), false);
		_logic.EndRegistration();
		_logic.Init(Utils.LoadBinary("/Export/" + mission.sceneName), Utils.LoadBinary("/Export/" + mission.sceneName + "_events"));
		_logic.Start();
		_level = _logic.GetLevel();
		_hero = _level.units.Find(u => u.IsMainHero());
		_cultist = Cell(2, 6).occupant;
		_other = Cell(5, 6).occupant;
		_gunner = Cell(4, 7).occupant;
	}

	// The next test reloads the shipped tables, without the cards added here.
	public void Dispose()
	{
		Loaded.SetValue(null, false);
	}

	CellData Cell(int i, int j)
	{
		return _level.map.GetCellData(i, j);
	}

	// A Use card aimed at an enemy unit: 3 damage, Round area of range 6, unless the pairs (column, value) say otherwise.
	static CardData Card(int id, params object[] pairs)
	{
		var map = new ValuesMap { { "id", id }, { "name", "test" + id }, { "image_name", "" }, { "trigger_card_remains", false },
			{ "type", 1 }, { "selection_type", 1 }, { "targets_type", 2 }, { "effort", 1 }, { "accuracy", 100 }, { "range", 6 },
			{ "action_type", 0 }, { "action_parameter1", 3 }, { "additional_action_type", -1 }, { "amount_restriction", 4 }, { "armor_type0_compatible", true } };
		foreach (string col in ("second_name_id description_template_id backside_text_id hand_type area_type targets_num radius move_points_bonus " +
			"ammo_capacity weapon craft_group action_parameter2 action_parameter3 rarity lesser_card_id greater_card_id action_visual_effect " +
			"additional_action_parameter1 additional_action_parameter2 additional_action_parameter3 additional_action_visual_effect " +
			"additional_action_target trigger_condition1_type trigger_condition1_check_when trigger_condition2_type trigger_condition2_check_when " +
			"trigger_condition1_param1 trigger_condition1_param2 trigger_condition2_param1 trigger_condition2_param2 trigger_action_type " +
			"trigger_action_parameter1 trigger_action_parameter2 trigger_action_parameter3 trigger_action_visual_effect trigger_action_target").Split(' '))
			map[col] = 0;
		for (int k = 0; k < pairs.Length; k += 2)
			map[(string)pairs[k]] = pairs[k + 1] is Enum ? Convert.ToInt32(pairs[k + 1]) : pairs[k + 1];
		((IDatabase)new CardsDB()).AddItem(map);
		CardsDB.Link();
		return CardsDB.Get(id);
	}

	// A barrier halves the whole damage and costs one point (Destroy: all points; Ignore: neither); a shot whose every
	// attack misses removes no barrier; a QTE shot never misses and adds its truncated percent; damage is split over
	// the weapon's attacks with the remainder on one of them.
	[Theory]
	[InlineData(6, CardData.DefenceInteraction.Normal, 100, 0, -1, 0, 2, 0)]
	[InlineData(6, CardData.DefenceInteraction.Normal, 100, 2, -1, 0, 5, 1)]
	[InlineData(6, CardData.DefenceInteraction.Ignore, 100, 2, -1, 0, 2, 2)]
	[InlineData(6, CardData.DefenceInteraction.Destroy, 100, 2, -1, 0, 5, 0)]
	[InlineData(7, CardData.DefenceInteraction.Normal, -1, 2, -1, 0, 8, 2)]
	[InlineData(7, CardData.DefenceInteraction.Normal, -1, 0, 50, 0, -2, 0)]
	[InlineData(7, CardData.DefenceInteraction.Normal, 100, 0, -1, 9, 1, 0)]
	public void DamageMeetsDefence(int damage, CardData.DefenceInteraction interaction, int accuracy, int defence, int qte, int weapon, int health, int defenceLeft)
	{
		CardData shot = Card(9001, "action_parameter1", damage, "action_parameter3", interaction, "accuracy", accuracy, "weapon", weapon);
		_cultist.SetStats(-1, -1, defence, -1);
		UseCardRequest.UseCard(_hero, shot, -1, _cultist.GetCell(), _logic, qte);
		Assert.Equal(health, _cultist.health);
		Assert.Equal(defenceLeft, _cultist.defencePoints);
	}

	[Fact]
	public void CardOutOfRangeOnNoUnitOrOnAllyIsRefused()
	{
		CardData shot = Card(9001, "range", 5);
		ServerUnit mate = Cell(3, 0).occupant;
		Assert.Throws<Exception>(() => UseCardRequest.UseCard(_hero, shot, -1, _cultist.GetCell(), _logic));
		Assert.Throws<Exception>(() => UseCardRequest.UseCard(_hero, shot, -1, Cell(2, 3), _logic));
		Assert.Throws<Exception>(() => UseCardRequest.UseCard(_hero, shot, -1, mate.GetCell(), _logic));
		Assert.Equal(8, _cultist.health);
		Assert.Equal(mate.maxHealth, mate.health);
	}

	// A radius card hits every targetable unit in the square around its cell, an ally too, and nobody outside it.
	[Fact]
	public void SplashHitsTheSquareAroundTheTargetCell()
	{
		CardData grenade = Card(9002, "type", CardData.Type.UseNoMove, "selection_type", CardData.SelectionType.Cell, "radius", 1);
		ServerUnit mate = _level.units.Find(u => u.team == 0 && !u.IsMainHero());
		mate.SetCell(Cell(3, 4));
		UseCardRequest.UseCard(_hero, grenade, -1, Cell(3, 5), _logic);
		Assert.Equal(new[] { 5, 9, 8, 6 }, new[] { _cultist.health, mate.health, _other.health, _gunner.health });
	}

	[Theory]
	[InlineData(CardData.AreaType.Round, ServerUnit.Direction.Up, 2, "3,5 2,4 3,4 4,4 1,3 2,3 3,3 4,3 5,3 2,2 3,2 4,2 3,1")]
	[InlineData(CardData.AreaType.Sector, ServerUnit.Direction.Right, 1, "3,3 4,2 4,3 4,4")]
	[InlineData(CardData.AreaType.Sector, ServerUnit.Direction.Down, 1, "2,2 3,2 4,2 3,3")]
	[InlineData(CardData.AreaType.Flamer, ServerUnit.Direction.Left, 4, "2,3 1,3 0,4 0,3 0,2 -1,4 -1,3 -1,2")]
	[InlineData(CardData.AreaType.Line, ServerUnit.Direction.Down, 2, "3,2 3,1")]
	[InlineData(CardData.AreaType.RangedLine, ServerUnit.Direction.Right, 2, "4,2 5,2 4,3 5,3 4,4 5,4")]
	public void AreaCoversItsCells(CardData.AreaType type, ServerUnit.Direction direction, int range, string cells)
	{
		var expected = new HashSet<string>(cells.Split(' '));
		Area area = AreaFactory.Create(type);
		area.Init(3, 3, direction, range);
		area.PrepareForIterate();
		var walked = new HashSet<string>();
		int i, j;
		while (area.GetNextCell(out i, out j))
			walked.Add(i + "," + j);
		Assert.Equal(expected, walked);
		for (i = -2; i < 9; i++)
			for (j = -2; j < 9; j++)
				Assert.Equal(expected.Contains(i + "," + j), area.IsInside(i, j));
	}

	// A wall of busy cells at i = 2 (j 0..5) and the cultist on (2,6) leave (2,7) as the only way from (0,4) to (4,4).
	[Fact]
	public void PathGoesAroundWallsAndKeepsItsLimits()
	{
		_hero.SetCell(Cell(0, 4));
		for (int j = 0; j < 6; j++)
			Cell(2, j).isBusy = true;
		CellPath path = PathFinder.FindPath(_level, _hero, Cell(0, 4), Cell(4, 4), false);
		Assert.Equal(10, path.TotalCost);
		Assert.Equal(11, path.Count());
		Assert.Contains(Cell(2, 7), path);
		Assert.All(path.Skip(1), c => Assert.False(c.isBusy));
		Assert.Null(PathFinder.FindPath(_level, _hero, Cell(0, 4), Cell(4, 4), false, 9));
		Assert.Equal(8, PathFinder.FindPath(_level, _hero, Cell(0, 4), Cell(4, 4), false, -1, true).TotalCost);
		Assert.Equal(4, PathFinder.FindPath(_level, _hero, Cell(0, 4), Cell(4, 4), true).TotalCost);
		Cell(2, 7).isBusy = true;
		Assert.Null(PathFinder.FindPath(_level, _hero, Cell(0, 4), Cell(4, 4), false));
	}

	// An enemy's loaded overwatch weapon fires once per turn at a unit that ends its move inside the weapon's area.
	[Fact]
	public void OverwatchFiresOncePerTurnAtTheMovedUnit()
	{
		CardData watch = Card(9003, "type", CardData.Type.ActiveEquip, "action_parameter1", 5, "action_parameter2", 100, "ammo_capacity", 2, "range", 4);
		ServerUnit mover = _logic.GetCurrentUnit();
		int i = mover.GetCell().i;
		mover.SetStats(-1, -1, 0, -1);
		_cultist.SetCell(Cell(i, 5));
		_cultist.Equip(watch, 0);
		int health = mover.health;

		new UseCardRequest { action = UseCardRequest.ACTION_MOVE, cardIndex = 0, targetCellI = i, targetCellJ = 2 }.Execute(_logic);
		Assert.Equal(Cell(i, 2), mover.GetCell());
		Assert.Equal(health - 5, mover.health);
		Assert.Equal(1, _cultist.GetEquipment()[0].ammoCapacity);

		new UseCardRequest { action = UseCardRequest.ACTION_MOVE, cardIndex = 0, targetCellI = i, targetCellJ = 1 }.Execute(_logic);
		Assert.Equal(health - 5, mover.health);
		Assert.Equal(1, _cultist.GetEquipment()[0].ammoCapacity);
	}

	// Efforts all drop by the least one; the first unit in list order at zero acts and goes to the end of the list.
	// Passing a turn without using a card costs 4 effort.
	[Fact]
	public void TurnGoesToTheLeastEffort()
	{
		ServerUnit first = _logic.GetCurrentUnit();
		foreach (ServerUnit unit in _level.units)
			unit.SetStats(-1, unit == first ? 0 : unit == _cultist || unit == _gunner ? 3 : 7, -1, -1);
		ServerUnit[] tied = _level.units.Where(u => u == _cultist || u == _gunner).ToArray();

		_logic.PassTurn();
		Assert.Same(tied[0], _logic.GetCurrentUnit());
		Assert.Same(tied[0], _level.units.Last());
		Assert.Equal(1, first.GetEffort());
		Assert.All(_level.units.Where(u => u.IsMovable() && !tied.Contains(u) && u != first), u => Assert.Equal(4, u.GetEffort()));

		_logic.PassTurn();
		Assert.Same(tied[1], _logic.GetCurrentUnit());
		Assert.Equal(4, tied[0].GetEffort());
	}

	// Damage worth half the hero's health fills its rage; an enraged unit drops to zero effort and takes the next turn.
	[Fact]
	public void EnragedHeroTakesTheNextTurn()
	{
		foreach (ServerUnit unit in _level.units)
			unit.SetStats(-1, unit == _hero ? 9 : 5, 0, -1);
		UseCardRequest.UseCard(_cultist, Card(9001, "action_parameter1", 10), -1, _hero.GetCell(), _logic);
		Assert.True(_hero.IsRageFull());
		Assert.Equal(0, _hero.GetEffort());
		_logic.PassTurn();
		Assert.Same(_hero, _logic.GetCurrentUnit());
	}

	// A status replays its card with the status power at each start of the unit's turn, for its duration only.
	[Fact]
	public void StatusHitsAtTurnStartForItsDuration()
	{
		Card(9004, "targets_type", CardData.TargetType.Everyone, "range", 0, "action_parameter1", 1);
		CardData poison = Card(9005, "action_type", CardData.ActionType.StatusUnitStartTurn, "action_parameter1", 9004, "action_parameter2", 3, "action_parameter3", 2);
		UseCardRequest.UseCard(_hero, poison, -1, _cultist.GetCell(), _logic);
		Assert.Equal(8, _cultist.health);
		var healths = new List<int>();
		for (int turn = 0; turn < 3; turn++)
		{
			foreach (ServerUnit unit in _level.units)
				unit.SetStats(-1, unit == _cultist ? 0 : 50, -1, -1);
			_logic.PassTurn();
			Assert.Same(_cultist, _logic.GetCurrentUnit());
			healths.Add(_cultist.health);
		}
		Assert.Equal(new[] { 5, 2, 2 }, healths);
	}

	// A buff plays its card when its event comes and its condition holds, as often as its use count allows.
	[Fact]
	public void BuffFiresOnItsEventWithinItsUseCount()
	{
		CardData shot = Card(9001, "range", 9);
		var heal = new Buff();
		heal.Setup(Buff.ConditionType.None, Buff.EventType.TakeDamage, Buff.UseType.UseCardOnSelf, Buff.SpecialType.Normal, CardsDB.Get(5030), 1);
		_cultist.AddBuff(heal);
		UseCardRequest.UseCard(_hero, shot, -1, _cultist.GetCell(), _logic);
		Assert.Equal(8, _cultist.health);
		UseCardRequest.UseCard(_hero, shot, -1, _cultist.GetCell(), _logic);
		Assert.Equal(5, _cultist.health);

		var halo = new Buff();
		halo.Setup(Buff.ConditionType.KillEnemy, Buff.EventType.KillUnits, Buff.UseType.UseCardOnSelf, Buff.SpecialType.Normal, CardsDB.Get(191200), -1);
		_hero.AddBuff(halo);
		_hero.SetStats(-1, -1, 0, -1);
		UseCardRequest.UseCard(_hero, shot, -1, _gunner.GetCell(), _logic);
		Assert.Equal(0, _hero.defencePoints);
		UseCardRequest.UseCard(_hero, shot, -1, _gunner.GetCell(), _logic);
		Assert.True(_gunner.IsDead());
		Assert.Equal(2, _hero.defencePoints);
	}

	// A trigger card in the target's hand answers an attack on its owner by hitting the attacker, and leaves the hand.
	[Fact]
	public void TriggerInTheTargetsHandHitsBack()
	{
		Card(9006, "trigger_condition1_type", Trigger.Condition.Type.IsAttack, "trigger_condition1_check_when", 1,
			"trigger_condition2_check_when", 1, "trigger_action_type", 0, "trigger_action_parameter1", 4, "trigger_action_target", 1);
		_cultist.AddCards(new[] { 9006 });
		_hero.SetStats(-1, -1, 0, -1);
		UseCardRequest.UseCard(_hero, Card(9001), -1, _cultist.GetCell(), _logic);
		Assert.Equal(5, _cultist.health);
		Assert.Equal(16, _hero.health);
		Assert.DoesNotContain(CardsDB.Get(9006), _cultist.GetHand());
	}

	// The attacker's own trigger raises the shot by 3 only within its distance (Chebyshev 2), and is spent only then.
	[Theory]
	[InlineData(2, 2, false)]
	[InlineData(4, 5, true)]
	public void TriggerRaisesDamageWithinItsDistance(int j, int health, bool kept)
	{
		Card(9007, "trigger_condition1_type", Trigger.Condition.Type.AttackOnLesserDistance, "trigger_condition1_param1", 2,
			"trigger_action_type", CardData.ActionType.ModifyParam, "trigger_action_parameter1", 1, "trigger_action_parameter2", 0, "trigger_action_parameter3", 3);
		_hero.AddCards(new[] { 9007 });
		_cultist.SetCell(Cell(2, j));
		UseCardRequest.UseCard(_hero, Card(9001), -1, _cultist.GetCell(), _logic);
		Assert.Equal(health, _cultist.health);
		Assert.Equal(kept, _hero.GetHand().Contains(CardsDB.Get(9007)));
	}

	// A kill condition counts only the killer team it names; its completion adds to a global parameter, whose check
	// completes another event that wins the mission.
	[Fact]
	public void QuestKillConditionChainsToVictory()
	{
		QuestEventManager quests = _level.questEventManager;
		quests.GetGlobalParameterNames().Add("kills");
		quests.GetGlobalParameters().Add(0);
		var kill = new QuestEvent("kill", 1, _level);
		var killed = new QuestCondition { type = QuestCondition.Type.KillUnit };
		killed.parameters[QuestCondition.KEY_UNIT] = 101;
		killed.parameters[QuestCondition.KEY_TEAM] = 0;
		kill.AddCondition(killed);
		var add = new QuestEffect { type = QuestEffect.Type.AddToGlobalParameter };
		add.parameters[QuestEffect.KEY_GLOBAL_PARAMETER_INDEX] = 0;
		add.parameters[QuestEffect.KEY_VALUE] = 5;
		kill.AddEffect(add);
		var check = new QuestEvent("check", 2, _level);
		var reached = new QuestCondition { type = QuestCondition.Type.GlobalParameterCheck };
		reached.parameters[QuestCondition.KEY_VALUE] = 5;
		check.AddCondition(reached);
		var win = new QuestEffect { type = QuestEffect.Type.WinMission };
		win.parameters[QuestEffect.KEY_VALUE] = 0;
		check.AddEffect(win);
		quests.AddEvent(kill);
		quests.AddEvent(check);

		_cultist.Damage(20, _gunner, null);
		Assert.False(kill.IsComplete());
		Assert.False(_logic.IsGameEnded());

		_other.Damage(20, _hero, null);
		Assert.True(kill.IsComplete());
		Assert.Equal(5, quests.GetGlobalParameterValueByIndex(0));
		Assert.True(check.IsComplete());
		Assert.True(_logic.IsGameEnded());
		Assert.True(quests.IsWonMission());
	}
}
