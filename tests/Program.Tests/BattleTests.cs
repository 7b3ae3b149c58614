using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SelroVan;
using SelroVan.AI;
using SelroVan.Operations;
using SelroVan.GameData;
using UnityEngine;
using Xunit;

// The battle jobs played offline on the shipped missions, through GameLogic, GameUI and ServerRequest's local game.
public class BattleTests : GameTest
{
	// The level scene's objects that the editor would hold: the map's cells, the player spawner with its unit
	// prefabs, the level's own units, the camera and the battle UI, each public reference given a plain object.
	public class LevelScene : MonoBehaviour
	{
		static readonly int[] Squad = { 1, 2, 3, 11, 12, 13, 14, 15 };
		static GameUI ui;

		void Awake()
		{
			var root = new GameObject("Scene");
			root.SetActive(false);
			var prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
			var map = Add<CellMap>(root, "CellMap");
			map.cellNumX = map.cellNumZ = 8;
			var cells = new Cell[8, 8];
			for (int i = 0; i < 8; i++)
				for (int j = 0; j < 8; j++)
				{
					cells[i, j] = Add<Cell>(map.gameObject, "Cell");
					cells[i, j].i = i;
					cells[i, j].j = j;
					cells[i, j].transform.position = new Vector3(i * 2f, 0f, j * 2f);
					Collide(cells[i, j], "Cell", new Vector3(2f, 0.1f, 2f));
				}
			var spawner = Add<Spawner>(root, "PlayerSpawner");
			spawner.spawnPlayer = true;
			spawner.questObjectId = 1;
			spawner.spawnCells = Enumerable.Range(0, 6).Select(k => new Spawner.SpawnCell { cell = cells[2 + k % 3, k / 3] }).ToArray();
			spawner.spawnUnits = Squad.Select(id => new Spawner.SpawnUnit((UnitsTypes.DataType)id, MakeUnit(Child(prefabs, "Unit" + id)))).ToArray();
			var level = new LevelData(ServerRequest.account, ServerRequest.missionData);
			level.SetTeamsHumanity(new Dictionary<int, bool> { { 0, true }, { 1, false } });
			level.Init(Utils.LoadBinary("/Export/" + Application.loadedLevelName));
			// The level's units stand at the scene's top, as the spawned ones: a parent would be their root (Unit.GetTransform).
			var levelUnits = level.units.Select(unit => new GameObject("LevelUnit" + unit.id)).ToList();
			foreach (var go in levelUnits)
			{
				go.SetActive(false);
				MakeUnit(go);
			}
			Add<UICamera>(root, "UICamera");
			foreach (Type type in new[] { typeof(MaterialManager), typeof(SoundManager), typeof(WeaponManager), typeof(CameraMovement) })
			{
				var c = Add<Component>(root, type.Name, type);
				Wire(c, c.gameObject, prefabs, 0);
				if (c is CameraMovement view)
				{
					view.mainCamera.gameObject.tag = "MainCamera";
					view.mainCamera.transform.parent = view.rootTransform;
					view.mainCamera.transform.localPosition = new Vector3(0f, 12f, -8f);
					view.mainCamera.gameObject.AddComponent<QuickTimeEventScreenEffectsController>();
				}
			}
			ui = Add<GameUI>(root, "GameUI");
			Wire(ui, ui.gameObject, prefabs, 0);
			foreach (var dialog in new[] { ui.victoryDialog, ui.defeatDialog, ui.menuDialog, ui.missinObjectives.gameObject, ui.victoryChallengeScreen.gameObject, ui.gameMessage.gameObject })
				dialog.SetActive(false);
			ui.popupVictoryFx.animationBreakTimer = 1f;
			var qte = Add<QuickTimeEventManager>(root, "QuickTimeEventManager");
			qte.qteScreenPrefab = Add<QuickTimeEventUI>(prefabs, "QteScreen");
			Wire(qte.qteScreenPrefab, qte.qteScreenPrefab.gameObject, prefabs, 0);
			ui.equipSlots = ui.equipSlots.Take(2).ToArray();
			for (int k = 0; k < 2; k++)
			{
				ui.equipSlots[k].index = k;
				ui.equipSlots[k].gameObject.AddComponent<UIButtonMessage>();
			}
			root.SetActive(true);
			levelUnits.ForEach(go => go.SetActive(true));
		}

		static Unit MakeUnit(GameObject go)
		{
			var unit = go.AddComponent<Unit>();
			unit.gameObject.AddComponent<Health>();
			unit.gameObject.AddComponent<UnitAnimation>();
			Collide(unit, "Unit", new Vector3(1f, 2f, 1f));
			return unit;
		}

		// The prefabs' colliders on the layers that the click's raycast looks at.
		static void Collide(Component c, string layer, Vector3 size)
		{
			c.gameObject.AddComponent<BoxCollider>().size = size;
			c.gameObject.layer = LayerMask.NameToLayer(layer);
		}

		static T Add<T>(GameObject parent, string name) where T : Component => Child(parent, name).AddComponent<T>();

		static GameObject Child(GameObject parent, string name)
		{
			var go = new GameObject(name);
			go.transform.parent = parent.transform;
			return go;
		}

		// Children that the UI code looks up by name.
		static readonly Dictionary<string, string[]> Named = new Dictionary<string, string[]> {
			{ "bigHeader", new[] { "LabelType", "LabelEffort" } }, { "normalHeader", new[] { "LabelType", "LabelEffort" } },
			{ "victoryDialog", new[] { "OkButton", "RestartButton" } }, { "menuDialog", new[] { "ButtonLobby", "ButtonRestart" } } };

		static void Wire(object target, GameObject owner, GameObject prefabs, int depth)
		{
			foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				object v = f.GetValue(target);
				if (v is UnityEngine.Object o ? o != null : v != null && !(v is Array a && a.Length == 0))
					continue;
				Type t = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
				if (t == typeof(GameUI) || t == target.GetType())
				{
					f.SetValue(target, t == typeof(GameUI) ? ui : null);
					continue;
				}
				var parent = f.Name.EndsWith("Prefab") ? prefabs : owner;
				object made = null;
				if (t == typeof(GameObject) || t == typeof(Transform))
				{
					var go = new GameObject(f.Name);
					go.transform.parent = parent.transform;
					foreach (string name in Named.TryGetValue(f.Name, out var names) ? names : new string[0])
						Add<UILabel>(go, name);
					made = t == typeof(GameObject) ? (object)go : go.transform;
				}
				else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && depth < 5)
				{
					var child = Add<Component>(parent, f.Name, t);
					if (child is UILabel)
						child.gameObject.AddComponent<UILocalize>().key = f.Name + "_0";
					Wire(child, child.gameObject, prefabs, depth + 1);
					made = child;
				}
				else if (typeof(UnityEngine.Object).IsAssignableFrom(t) && !typeof(Component).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
					made = Activator.CreateInstance(t);
				else if (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && t.Namespace == null && t.GetConstructor(Type.EmptyTypes) != null && depth < 5)
				{
					made = Activator.CreateInstance(t);
					Wire(made, owner, prefabs, depth + 1);
				}
				if (made == null && f.FieldType.IsArray)
					made = Array.CreateInstance(t, 0);
				else if (made != null && f.FieldType.IsArray)
				{
					var array = Array.CreateInstance(t, 3);
					for (int k = 0; k < 3; k++)
						array.SetValue(made, k);
					made = array;
				}
				if (made != null)
					f.SetValue(target, made);
			}
		}

		static T Add<T>(GameObject parent, string name, Type type) where T : Component
		{
			var go = new GameObject(name);
			go.transform.parent = parent.transform;
			return (T)go.AddComponent(type);
		}
	}

	public BattleTests()
	{
		SystemInfo.systemMemorySize = 1024;
		Constants.IS_OFFLINE_BUILD = true;
		ServerRequest.isOfflinePlay = true;
		ServerRequest.isTutorial = ServerRequest.isPvp = ServerRequest.isPlayingFromLobby = false;
		ServerRequest.SetOneTimeResponseListener(null);
		DelayedRequests().Clear();
		GameLogic.savedGame = null;
		GameDataManager.CheckDataIsLoaded();
		ServerRequest.account = Utils.LoadAccount();
	}

	static ServerGameLogic Server => (ServerGameLogic)typeof(ServerRequest).GetField("_serverGameLogic", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

	// Starts the mission from the lobby and runs frames until the first of the player's units has its turn.
	static GameLogic Play(int missionId, params int[] deck)
	{
		if (deck.Length > 0)
			ServerRequest.account.decks[(int)ServerRequest.account.selectedArmor].cards =
				deck.Select(id => new AccountData.DeckCard { cardId = id, count = 10 }).ToList();
		var game = Start(missionId);
		Until(() => PlayersTurn(game));
		return game;
	}

	// In the lobby, starts the mission with the account's squad as the mission config screen does, until its level is loaded.
	internal static GameLogic Start(int missionId)
	{
		EngineLoop.scenes = new Dictionary<string, Type[]> { { MissionsDB.Get(missionId).sceneName, new[] { typeof(LevelScene), typeof(GameLogic) } },
			{ "LoadingScreen", new[] { typeof(SceneLoaderLogic) } }, { "Lobby", new[] { typeof(LobbyLogic) } } };
		Application.LoadLevel("Lobby");
		Frames(1);
		ServerRequest.StartGame(missionId, ServerRequest.account.selectedMates, ServerRequest.account.selectedArmor);
		Until(() => GameLogic.IsExists());
		return GameLogic.Instance();
	}

	static bool PlayersTurn(GameLogic game) =>
		!game.IsWaitingForTurn() && !game.IsMissionStarting() && !game.LogicProcessorIsWorking() && game.GetCurrentUnit() != null && game.GetCurrentUnit().team == 0 && game.gameUi.IsUnitControlsVisible();

	static void Until(Func<bool> done, int frames = 3000)
	{
		for (int i = 0; i < frames && !done(); i++)
			Frames(1);
		Assert.True(done());
	}

	// Passes the mates' turns until the hero's; the player's units act before the enemy's on the first round.
	static void HeroTurn(GameLogic game)
	{
		while (!game.GetCurrentUnit().IsMainHero())
		{
			int index = Server.UnitTurnIndex;
			game.PassTurn();
			Until(() => PlayersTurn(game) && Server.UnitTurnIndex > index && game.GetCurrentUnit().id == Server.GetCurrentUnit().id);
		}
	}

	static ServerUnit ServerUnit(int id) => Server.GetLevel().FindUnit(id);

	static ServerUnit Enemy => Server.GetLevel().units.First(u => u.team == 1);

	[Fact]
	public void BattleStartsWithTheSquadSpawnedAndTheFirstPlayerUnitsTurn()
	{
		var game = Play(2);
		Assert.Equal(3 + 3, game.GetUnits().Count);
		Assert.Equal(Server.GetCurrentUnit().id, game.GetCurrentUnit().id);
		Assert.Equal(Server.GetCurrentUnit().GetHand().Count, game.GetCurrentUnit().GetHandSize());
	}

	// The hero's gene upgrade 2 (one card 1020) joins its deck once, whichever the hero's own and hero-targeted passes.
	[Fact]
	public void TheHerosUpgradeAddsItsCardOnce()
	{
		ServerRequest.account.upgrades.Add(2);
		var game = Play(2, 1010);
		var hero = Server.GetLevel().units.Find(u => u.IsMainHero());
		Assert.Single(hero.GetHand().Concat(hero.GetDeck()), c => c.id != 1010);
	}

	// Points at the spot on screen and presses Fire1 for one frame, as the player's tap.
	static void Click(Vector3 world)
	{
		Camera camera = Camera.main;
		Input.mousePosition = camera.ViewportToScreenPoint(camera.WorldToViewportPoint(world));
		Input.SetButton("Fire1", true);
		Frames(2);
		Input.SetButton("Fire1", false);
	}

	// The player opens the first card, moves with it, taps the cell ahead twice (select, confirm), then taps the left arrow;
	// the unit walks there on both sides and turns left; a second turn in the same action is refused.
	[Fact]
	public void MoveTakesTheUnitToTheClickedCellAndTheArrowClickTurnsIt()
	{
		var game = Play(1, 1010);
		var unit = game.GetCurrentUnit();
		var ui = game.gameUi;
		var cards = (SmallCardContainer[])typeof(GameUI).GetField("_cards", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ui);
		ui.OnCardClick(cards[0]);
		ui.OnMoveClick();
		Frames(2);
		Cell target = game.Map().GetCell(unit.cell.i, unit.cell.j + 1);
		Click(target.position);
		Click(target.position);
		var move = (MoveLogic)game.GetLogicProcessor().GetLogic();
		Until(() => move.GetCurrentState() == MoveLogic.State.SelectDirection);
		Assert.Equal(target, unit.cell);
		Assert.Equal(target.j, ServerUnit(unit.id).GetCell().j);
		Click(target.position - 2f * Vector3.right);
		Until(() => !game.LogicProcessorIsWorking());
		Assert.Equal(SelroVan.ServerUnit.Direction.Left, ServerUnit(unit.id).direction);
		Assert.Equal(SelroVan.ServerUnit.Direction.Left, unit.GetServerUnit().direction);
		ServerRequest.SetUnitDirection(SelroVan.ServerUnit.Direction.Right);
		Frames(5);
		Assert.Equal(SelroVan.ServerUnit.Direction.Left, ServerUnit(unit.id).direction);
	}

	// Two fingers spread apart bring the battle camera down, within its zoom range, where it stays; two fingers turned by 30 degrees turn it by as much.
	[Fact]
	public void APinchZoomsAndATwistTurnsTheBattleCamera()
	{
		var view = Play(1).GetCameraMovement();
		float height = view.mainCamera.transform.position.y, yaw = view.rootTransform.rotation.eulerAngles.y;
		Vector2 center = new Vector2(640f, 360f), apart = new Vector2(50f, 0f), turned = new Vector2(86.6f, 50f);
		Touch(center, apart);
		Touch(center, 2f * apart);
		Input.SetTouches();
		Assert.True(view.mainCamera.transform.position.y < height - 1f);
		Frames(10);
		Assert.True(view.mainCamera.transform.position.y < height - 1f);
		Touch(center, 2f * apart);
		Touch(center, turned);
		Input.SetTouches();
		Assert.Equal(30.0, (view.rootTransform.rotation.eulerAngles.y - yaw + 360f) % 360f, 1);
	}

	// Two fingers on the screen, mirrored about the center, for two frames (the camera reads the last frame's input).
	static void Touch(Vector2 center, Vector2 offset)
	{
		Input.SetTouches(center - offset, center + offset);
		Frames(2);
	}

	// The tutorial's objectives: the victory condition's text on the label and the panel; a medkit completes the
	// optional challenge, whose row turns done, with its popup and the hero's story message.
	[Fact]
	public void ObjectivesShowTheConditionsTextAndTheMedkitChallengeEndsWithAStoryMessage()
	{
		var game = Play(1, 5030);
		HeroTurn(game);
		var ui = game.gameUi;
		foreach (var label in new[] { ui.missinObjectives.objectivePrefab.textLabel, ui.gameMessage.textLabel, ui.popupRewardMessage.textLabel })
			UnityEngine.Object.DestroyImmediate(label.GetComponent<UILocalize>());
		ui.OnObjectivesClick();
		var main = ui.missinObjectives.mainObjectiveContainer.GetComponentInChildren<ObjectiveUI>();
		var medkit = ui.missinObjectives.optionalObjectivesGrid.GetComponentInChildren<ObjectiveUI>();
		Assert.Equal("Kill all enemies", ui.mainQuestLabel.text);
		Assert.Equal("Kill all enemies", main.textLabel.text);
		Assert.Equal("Use a medkit", medkit.textLabel.text);
		Assert.False(medkit.mainMissionCompleteIcon.activeSelf);
		game.UseCard(0, false);
		Until(() => ui.IsShowsGameMessage());
		Assert.Equal("Patched up. Let's go on.", ui.gameMessage.textLabel.text);
		Assert.True(medkit.mainMissionCompleteIcon.activeSelf);
		Assert.Equal("Challenge complete!", ui.popupRewardMessage.textLabel.text);
		ui.OnNextGameMessageClick();
		ui.OnNextGameMessageClick();
		Until(() => PlayersTurn(game));
	}

	[Fact]
	public void AttackPicksTheTargetByItsIconAndBothSidesApplyTheSameHit()
	{
		var game = Play(2, 1010);
		int hand = game.GetCurrentUnit().GetHandSize();
		game.UseCard(0, false);
		Frames(2);
		game.gameUi.OnTargetClick(game.gameUi.targetsIcons[0].gameObject);
		game.gameUi.OnTargetClick(game.gameUi.targetsIcons[0].gameObject);
		Until(() => !game.LogicProcessorIsWorking());
		Assert.Equal(hand - 1, game.GetCurrentUnit().GetHandSize());
		foreach (Unit unit in game.GetUnits())
			Assert.Equal(ServerUnit(unit.id).health, unit.GetServerUnit().health);
	}

	// The hero equips a plasma pistol and fires it (its two actions); on its next turn another pistol card refills the slot.
	[Fact]
	public void EquipPutsTheCardInTheSlotAndReloadRefillsItOnBothSides()
	{
		ServerRequest.account.selectedArmor = AccountData.ArmorType.Terminator;
		var game = Play(2, 5600);
		HeroTurn(game);
		var hero = game.GetCurrentUnit();
		game.EquipCard(0, 0, false);
		Until(() => !game.LogicProcessorIsWorking());
		Assert.Equal(5600, hero.GetEquipment()[0].card.id);
		Assert.Equal(5600, ServerUnit(hero.id).GetEquipment()[0].card.id);
		int index = Server.UnitTurnIndex;
		game.UseEquip(0);
		Frames(2);
		game.gameUi.OnTargetClick(game.gameUi.targetsIcons[0].gameObject);
		game.gameUi.OnTargetClick(game.gameUi.targetsIcons[0].gameObject);
		Until(() => PlayersTurn(game) && Server.UnitTurnIndex > index && game.GetCurrentUnit().id == Server.GetCurrentUnit().id);
		Assert.Equal(2, hero.GetEquipment()[0].ammoCapacity);
		HeroTurn(game);
		int hand = hero.GetHandSize();
		game.EquipCard(0, 0, true);
		Until(() => !game.LogicProcessorIsWorking());
		Assert.Equal(3, hero.GetEquipment()[0].ammoCapacity);
		Assert.Equal(3, ServerUnit(hero.id).GetEquipment()[0].ammoCapacity);
		Assert.Equal(hand - 1, hero.GetHandSize());
	}

	[Fact]
	public void DroppingTwoCardsDrawsTwoNewOnes()
	{
		var game = Play(1);
		var unit = game.GetCurrentUnit();
		int hand = unit.GetHandSize();
		game.DropCards(new[] { 0, 1 });
		Frames(5);
		Assert.Equal(hand, unit.GetHandSize());
		Assert.Equal(Server.GetCurrentUnit().GetHand().Select(c => c.id), unit.GetHand().Select(c => c.id));
	}

	[Fact]
	public void EndTurnPassesToTheNextUnitAndTheEnemyAiPlaysItsTurn()
	{
		var game = Play(1);
		CellData start = Enemy.GetCell();
		int enemyTurns = 0;
		for (int turn = 0; turn < 4 && enemyTurns == 0; turn++)
		{
			int index = Server.UnitTurnIndex, unit = game.GetCurrentUnit().id;
			game.PassTurn();
			Until(() => PlayersTurn(game) && game.GetCurrentUnit().id == Server.GetCurrentUnit().id && Server.UnitTurnIndex > index);
			Assert.NotEqual(unit, game.GetCurrentUnit().id);
			enemyTurns = Server.UnitTurnIndex - index - 1;
		}
		Assert.True(enemyTurns > 0);
		Assert.NotEqual(start, Enemy.GetCell());
		Assert.Equal(Enemy.GetCell().j, game.FindUnit(Enemy.id).GetServerUnit().GetCell().j);
	}

	// The server refuses a QTE shot without full rage. With it, the weapon attack runs the QTE: the game slows, the
	// player taps the screen until it closes, its percent goes with UseCard (3 sectors: 99), the shot never misses,
	// adds the percent to its damage, and the rage is spent on both sides.
	[Fact]
	public void RageAttackRunsTheQteAndSendsItsPercentWithTheHit()
	{
		var game = Play(2, 1010);
		HeroTurn(game);
		var hero = game.GetCurrentUnit();
		var enemy = ServerUnit(1);
		ServerRequest.UseCard(0, enemy.GetCell().i, enemy.GetCell().j, false, 100);
		Frames(5);
		Assert.Equal(enemy.maxHealth, enemy.health);
		ServerUnit(hero.id).AddRage(100);
		hero.GetServerUnit().AddRage(100);
		game.UseCard(0, false);
		Frames(2);
		game.gameUi.OnTargetClick(game.gameUi.targetsIcons[0].gameObject);
		game.gameUi.OnTargetClick(game.gameUi.targetsIcons[0].gameObject);
		var screen = QuickTimeEventManager.Instance().qteScreenPrefab;
		Until(() => screen.gameObject.activeSelf);
		Assert.True(Time.timeScale < 0.1f);
		for (int k = 0; k < 40; k++)
			screen.OnClick();
		Until(() => !game.LogicProcessorIsWorking() && Time.timeScale == 1f);
		Assert.Equal(enemy.maxHealth - 5, enemy.health);
		Assert.Equal(enemy.health, game.FindUnit(enemy.id).GetServerUnit().health);
		Assert.False(ServerUnit(hero.id).IsRageFull());
		Assert.False(hero.IsRageFull());
	}

	// The player's units shoot the wounded enemy whenever it is in a bolter's range, else pass, until the mission is won.
	[Fact]
	public void VictoryGrantsTheRewardSavesTheAccountAndShowsTheChallenges()
	{
		var game = Play(1);
		int cash = ServerRequest.account.cash[0];
		Enemy.Damage(Enemy.health - 1, null, null);
		game.FindUnit(Enemy.id).GetServerUnit().Damage(Enemy.health - 1, null, null);
		for (int turn = 0; turn < 20 && !game.gameUi.victoryDialog.activeSelf; turn++)
		{
			var unit = game.GetCurrentUnit().GetServerUnit();
			int bolter = unit.GetHand().FindIndex(c => c.id == 1010);
			if (bolter >= 0 && unit.GetActionsCount() > 0 && AIUtils.Distance(unit.GetCell(), game.FindUnit(Enemy.id).GetServerUnit().GetCell()) <= 6)
			{
				game.UseCard(bolter, false);
				Frames(2);
				game.gameUi.OnTargetClick(game.gameUi.targetsIcons[0].gameObject);
				game.gameUi.OnTargetClick(game.gameUi.targetsIcons[0].gameObject);
				Until(() => !game.LogicProcessorIsWorking() && (PlayersTurn(game) || game.gameUi.victoryDialog.activeSelf));
				continue;
			}
			int index = Server.UnitTurnIndex;
			game.PassTurn();
			Until(() => PlayersTurn(game) && Server.UnitTurnIndex > index && game.GetCurrentUnit().id == Server.GetCurrentUnit().id);
		}
		Assert.True(game.gameUi.victoryDialog.activeSelf);
		Assert.Equal(cash + 100, ServerRequest.account.cash[0]);
		Assert.Equal(cash + 100, Utils.LoadAccount().cash[0]);
		Until(() => game.gameUi.victoryChallengeScreen.gameObject.activeSelf);
	}

	[Fact]
	public void FallenHeroEndsTheMissionAndCanBeRevivedOnce()
	{
		Play(1);
		var hero = Server.GetLevel().units.First(u => u.IsMainHero());
		hero.Damage(hero.health, Enemy, null);
		ServerRequest.EndTurn();
		Frames(5);
		Assert.True(Server.IsGameEnded());
		var replies = new List<OperationCodes>();
		ServerRequest.SetOneTimeResponseListener(r => replies.Add(r.code));
		ServerRequest.ReviveMainHero();
		Frames(5);
		Assert.Equal(new[] { OperationCodes.ReviveMainHero }, replies);
		Assert.False(hero.IsDead());
		Assert.False(Server.IsGameEnded());
		hero.Damage(hero.health, Enemy, null);
		ServerRequest.EndTurn();
		ServerRequest.ReviveMainHero();
		Frames(5);
		Assert.True(hero.IsDead());
	}

	// The enemy's blow kills the wounded hero on its own turn: the client shows the defeat dialog with the revive, and
	// the revive spends a revive rune, brings the hero back and the battle goes on.
	[Fact]
	public void FallenHeroShowsTheDefeatDialogAndTheReviveResumesTheBattle()
	{
		var game = Play(1);
		var hero = game.GetUnits().Find(u => u.IsMainHero());
		foreach (var unit in new[] { hero.GetServerUnit(), ServerUnit(hero.id) })
			unit.Damage(unit.health - 1, null, null);
		var ui = game.gameUi;
		for (int turn = 0; turn < 40 && !ui.defeatDialog.activeSelf; turn++)
		{
			int index = Server.UnitTurnIndex;
			game.PassTurn();
			Until(() => ui.defeatDialog.activeSelf || PlayersTurn(game) && Server.UnitTurnIndex > index && game.GetCurrentUnit().id == Server.GetCurrentUnit().id);
		}
		Assert.True(ui.defeatDialog.activeSelf);
		Assert.True(ui.reviveButton.activeSelf);
		int[] cash = (int[])ServerRequest.account.cash.Clone();
		ui.OnReviveClick(ui.reviveButton);
		ui.messageBox.OnButtonClick(ui.messageBox.leftButton.gameObject);
		Until(() => PlayersTurn(game));
		Assert.False(ui.defeatDialog.activeSelf);
		Assert.False(hero.IsDead());
		Assert.False(Server.IsGameEnded());
		Assert.Equal(cash.Select((c, k) => c - OperationsCalculator.GetReviveCost()[k]), ServerRequest.account.cash);
	}

	[Fact]
	public void AbortSavesTheAccountAndGoesToTheLobby()
	{
		var game = Play(1);
		game.gameUi.OnExitClick();
		game.gameUi.messageBox.OnButtonClick(game.gameUi.messageBox.leftButton.gameObject);
		Until(() => Application.loadedLevelName == "Lobby" && Server == null);
		Assert.NotNull(Utils.OpenPersistentFileInput("account"));
	}

	// The application paused on the second unit's turn saves the battle: the level started again from the lobby comes back
	// to that unit and hand; a restart deletes the save and starts the mission afresh.
	[Fact]
	public void PauseSavesTheBattleTheLobbyResumesItAndARestartStartsFresh()
	{
		var game = Play(1);
		game.PassTurn();
		Until(() => PlayersTurn(game) && Server.UnitTurnIndex > 1 && game.GetCurrentUnit().id == Server.GetCurrentUnit().id);
		int unit = game.GetCurrentUnit().id;
		var hand = game.GetCurrentUnit().GetHand().Select(c => c.id).ToArray();
		EngineLoop.Pause(true);
		EngineLoop.Pause(false);
		game = Play(1);
		Assert.Equal(unit, game.GetCurrentUnit().id);
		Assert.Equal(hand, game.GetCurrentUnit().GetHand().Select(c => c.id));
		game.gameUi.OnRestartClick();
		game.gameUi.messageBox.OnButtonClick(game.gameUi.messageBox.leftButton.gameObject);
		Until(() => GameLogic.IsExists() && GameLogic.Instance() != game && PlayersTurn(GameLogic.Instance()));
		Assert.Equal(1, Server.UnitTurnIndex);
	}
}
