using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SelroVan.Actions;
using SelroVan.Events;
using SelroVan.GameData;
using SelroVan.GameOperations;
using SelroVan.Operations;
using SelroVan.Utils;
using Xunit;
using Action = SelroVan.Actions.Action;

public class SerializerTests : GameTest
{
	// A game operation carrying what the server's events and card uses hold; it keeps the copy that LocalUpdate executes.
	public class CarryRequest : AbstractGameOperation
	{
		public static CarryRequest executed;
		[Data(code = 0)] public AbstractEvent ready;
		[Data(code = 1)] public AbstractGameEvent[] events;
		[Data(code = 2)] public List<Action> actions;

		public CarryRequest() : base(OperationCodes.UseCard) { }

		protected override void ExecuteImpl()
		{
			executed = this;
		}
	}

	[Fact]
	public void OfflineRequestKeepsNestedAndPolymorphicFields()
	{
		ServerRequest.isOfflinePlay = true;
		ServerRequest.account = null;
		ServerRequest.OnGameAborted();
		var died = new UnitDiedEvent(new CardUsedEvent(7, 1010, 2, 3, new UseCardProcessor(), 2, 1))
		{
			triggeredEvents = new AbstractGameEvent[] { new CardsDroppedEvent(new[] { 0 }, new[] { 1001, 1020 }) }
		};
		var request = new CarryRequest
		{
			ready = new GameReadyEvent
			{
				missionId = 2, teamsHumanity = new Dictionary<int, bool> { { 0, true }, { 1, false } },
				opponentData = new GameReadyEvent.OpponentData { name = "foe", selectedArmor = AccountData.ArmorType.Scout, deck = new[] { 1001, 1010 } }
			},
			events = new AbstractGameEvent[] { died, new KillUnitsEvent(new[] { 4, 5 }) },
			actions = new List<Action> { ActionFactory.Create(CardData.ActionType.Damage, null),
				ActionFactory.Create(CardData.ActionType.StatusUnitUseCard, null), ActionFactory.Create(CardData.ActionType.AddDefenceIfMoreCards, null) }
		};
		AbstractResponse response = null;
		CarryRequest.executed = null;
		ServerRequest.SetOneTimeResponseListener(r => response = r);
		ServerRequest.unitTurnIndex = 3;
		ServerRequest.ExecuteGameOperation(request);
		for (int i = 0; i < 5; i++)
		{
			Frames(1);
			ServerRequest.LocalUpdate();
		}

		var copy = CarryRequest.executed;
		Assert.NotNull(response);
		Assert.NotSame(request, copy);
		Assert.Equal(3, copy.unitTurnIndex);

		var ready = Assert.IsType<GameReadyEvent>(copy.ready);
		Assert.False(ready.teamsHumanity[1]);
		Assert.Equal(AccountData.ArmorType.Scout, ready.opponentData.selectedArmor);
		Assert.Equal(new[] { 1001, 1010 }, ready.opponentData.deck);

		var gotDied = Assert.IsType<UnitDiedEvent>(copy.events[0]);
		Assert.Equal(1010, gotDied.cardUsedEvent.cardId);
		Assert.NotNull(gotDied.cardUsedEvent.useCardProcessor);
		Assert.Equal(new[] { 1001, 1020 }, Assert.IsType<CardsDroppedEvent>(gotDied.triggeredEvents.Single()).cardsDrawed);
		Assert.Equal(new[] { 4, 5 }, Assert.IsType<KillUnitsEvent>(copy.events[1]).unitIds);

		Assert.Equal(request.actions.Select(a => a.GetType()), copy.actions.Select(a => a.GetType()));
		Assert.Equal(CardData.ActionType.StatusUnitUseCard, copy.actions[1].actionType);
		// AddDefenceIfMoreCards and AddDefenceIfLessCards share a class; only the factory's setup tells them apart.
		var operation = typeof(AddDefenceIfMoreLessParamAction).GetField("_operation", BindingFlags.Instance | BindingFlags.NonPublic);
		Assert.Equal(AddDefenceIfMoreLessParamAction.Operation.More, operation.GetValue(copy.actions[2]));
	}
}
