using System;
using System.Collections.Generic;
using System.Linq;
using SelroVan;
using SelroVan.Areas;
using SelroVan.Buffs;
using SelroVan.GameData;
using SelroVan.GameOperations;
using SelroVan.PathFind;
using Xunit;

// The rules the battle jobs rest on, played on the shipped mission 1_01_jungle (8x8 open map; hero and two
// mates of team 0 at (2,0), (3,0), (4,0); cultists 101 of team 1 at (2,6) and (5,6), gunner 102 at (4,7)) with the
// shipped cards. A shot given a quick-time percent (0 adds nothing) never misses.
public class RulesTests : GameTest
{
	readonly ServerGameLogic _logic;
	readonly LevelData _level;
	readonly ServerUnit _hero, _cultist, _other, _gunner;

	public RulesTests()
	{
		GameDataManager.CheckDataIsLoaded();
		Constants.IS_OFFLINE_BUILD = true;
		ServerRequest.isPvp = false;
		ServerRequest.account = Utils.LoadAccount();
		MissionData mission = MissionsDB.Get(2);
		_logic = new ServerGameLogic(mission);
		_logic.RegisterUser(new LocalUser(), true);
		_logic.RegisterUser(new AIUser(), false);
		_logic.EndRegistration();
		_logic.Init(Utils.LoadBinary("/Export/" + mission.sceneName), Utils.LoadBinary("/Export/" + mission.sceneName + "_events"));
		_logic.Start();
		_level = _logic.GetLevel();
		_hero = _level.units.Find(u => u.IsMainHero());
		_cultist = Cell(2, 6).occupant;
		_other = Cell(5, 6).occupant;
		_gunner = Cell(4, 7).occupant;
	}

	CellData Cell(int i, int j)
	{
		return _level.map.GetCellData(i, j);
	}

	void Shoot(ServerUnit unit, int cardId, CellData target, int qte = 0)
	{
		UseCardRequest.UseCard(unit, CardsDB.Get(cardId), -1, target, _logic, qte);
	}

	// A barrier halves the whole damage and costs one point (melta_shot ignores it, assault_cannon destroys every point);
	// a quick-time shot adds its truncated percent; damage is split over the weapon's attacks with the remainder on one.
	[Theory]
	[InlineData(1011, 0, 0, 4, 0)]
	[InlineData(1011, 2, 0, 6, 1)]
	[InlineData(1030, 2, 0, 2, 2)]
	[InlineData(1031, 2, 0, 5, 0)]
	[InlineData(1031, 0, 0, 1, 0)]
	[InlineData(1011, 0, 60, 2, 0)]
	public void DamageMeetsDefence(int card, int defence, int qte, int health, int defenceLeft)
	{
		_cultist.SetStats(-1, -1, defence, -1);
		Shoot(_hero, card, _cultist.GetCell(), qte);
		Assert.Equal(health, _cultist.health);
		Assert.Equal(defenceLeft, _cultist.defencePoints);
	}

	// The autogun reaches 5 cells.
	[Fact]
	public void CardOutOfRangeOnNoUnitOrOnAllyIsRefused()
	{
		ServerUnit mate = Cell(3, 0).occupant;
		Assert.Throws<Exception>(() => Shoot(_hero, 2002, _cultist.GetCell()));
		Assert.Throws<Exception>(() => Shoot(_hero, 2002, Cell(2, 3)));
		Assert.Throws<Exception>(() => Shoot(_hero, 2002, mate.GetCell()));
		Assert.Equal(8, _cultist.health);
		Assert.Equal(mate.maxHealth, mate.health);
	}

	// The frag grenade hits every unit in the square around its cell, an ally too, and nobody outside it.
	[Fact]
	public void SplashHitsTheSquareAroundTheTargetCell()
	{
		ServerUnit mate = _level.units.Find(u => u.team == 0 && !u.IsMainHero());
		_hero.SetCell(Cell(3, 2));
		mate.SetCell(Cell(3, 4));
		Shoot(_hero, 5610, Cell(3, 5));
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

	// An enemy's loaded overwatch weapon (the sentry bolter) fires once per turn at a unit that ends its move inside its area.
	[Fact]
	public void OverwatchFiresOncePerTurnAtTheMovedUnit()
	{
		CardData watch = CardsDB.Get(1032);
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
		for (int shot = 0; shot < 3; shot++)
			Shoot(_cultist, 1011, _hero.GetCell());
		Assert.True(_hero.IsRageFull());
		Assert.Equal(0, _hero.GetEffort());
		_logic.PassTurn();
		Assert.Same(_hero, _logic.GetCurrentUnit());
	}

	// A status replays its card with the status power at each start of the unit's turn, for its duration only: the toxin
	// blade's status replays toxin at power 3 for two turns.
	[Fact]
	public void StatusHitsAtTurnStartForItsDuration()
	{
		Shoot(_hero, 1034, _cultist.GetCell());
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

	// A buff plays its card when its event comes and its condition holds, as often as its use count allows: the medkit once
	// on taking damage, the iron halo on a kill.
	[Fact]
	public void BuffFiresOnItsEventWithinItsUseCount()
	{
		var heal = new Buff();
		heal.Setup(Buff.ConditionType.None, Buff.EventType.TakeDamage, Buff.UseType.UseCardOnSelf, Buff.SpecialType.Normal, CardsDB.Get(5030), 1);
		_cultist.AddBuff(heal);
		var halo = new Buff();
		halo.Setup(Buff.ConditionType.KillEnemy, Buff.EventType.KillUnits, Buff.UseType.UseCardOnSelf, Buff.SpecialType.Normal, CardsDB.Get(191200), -1);
		_hero.AddBuff(halo);
		_hero.SetStats(-1, -1, 0, -1);
		var seen = new List<int>();
		for (int shot = 0; shot < 3; shot++)
		{
			Shoot(_hero, 1011, _cultist.GetCell());
			seen.Add(_cultist.health);
			seen.Add(_hero.defencePoints);
		}
		Assert.Equal(new[] { 8, 0, 4, 0, 0, 2 }, seen);
		Assert.True(_cultist.IsDead());
	}

	// A trigger card in the target's hand (counter_strike) answers an attack on its owner by hitting the attacker, and leaves the hand.
	[Fact]
	public void TriggerInTheTargetsHandHitsBack()
	{
		_cultist.AddCards(new[] { 1035 });
		_hero.SetStats(-1, -1, 0, -1);
		Shoot(_hero, 1011, _cultist.GetCell());
		Assert.Equal(4, _cultist.health);
		Assert.Equal(16, _hero.health);
		Assert.DoesNotContain(CardsDB.Get(1035), _cultist.GetHand());
	}

	// The attacker's own trigger (point_blank) raises the shot by 3 only within its distance (Chebyshev 2), and is spent only then.
	[Theory]
	[InlineData(2, 1, false)]
	[InlineData(4, 4, true)]
	public void TriggerRaisesDamageWithinItsDistance(int j, int health, bool kept)
	{
		_hero.AddCards(new[] { 1036 });
		_cultist.SetCell(Cell(2, j));
		Shoot(_hero, 1011, _cultist.GetCell());
		Assert.Equal(health, _cultist.health);
		Assert.Equal(kept, _hero.GetHand().Contains(CardsDB.Get(1036)));
	}

	// The shipped events win the mission for team 0 once no enemy is left, and not before.
	[Fact]
	public void MissionIsWonOnlyWhenTheLastEnemyFalls()
	{
		_cultist.Damage(20, _hero, null);
		_other.Damage(20, _hero, null);
		Assert.False(_logic.IsGameEnded());

		_gunner.Damage(20, _hero, null);
		Assert.True(_logic.IsGameEnded());
		Assert.True(_level.questEventManager.IsWonMission());
	}
}
