/*
 * As the main logic, Prepare sends the equip or reload request, and the UseCard response applies
 * it. When replayed from a server event, the logic finds the unit, shows the used card on the
 * right side and applies it at once without a request.
 */
using SelroVan.Events;
using SelroVan.GameData;
using SelroVan.Operations;

/// <summary>
/// Equip or reload a card into an equipment slot: sent to the server, applied on its answer.
/// </summary>
public class EquipLogic : AbstractLogic
{
	private int _slotIndex;
	private bool _reload;

	public EquipLogic(int slotIndex, bool reload)
	{
		_slotIndex = slotIndex;
		_reload = reload;
	}

	public override void Prepare(Unit unit, CardData card, int cardIndex, bool isMainLogic)
	{
		base.Prepare(unit, card, cardIndex, isMainLogic);
		// Without a unit or card the logic just ends and sends nothing.
		if (unit == null || card == null)
			_isEnd = true;
		else if (!IsEnd() && !_prepareFromServerEvent)
			ServerRequest.EquipCard(cardIndex, _slotIndex, _reload);
	}

	public override void Prepare(CardUsedEvent e, bool isMainLogic)
	{
		GameLogic gameLogic = SingletonOneScene<GameLogic>.Instance();
		Unit unit = gameLogic.FindUnit(e.unitId);
		// Set before calling the other Prepare so that overload skips the server request.
		_prepareFromServerEvent = true;
		Prepare(unit, CardsDB.Get(e.cardId), e.cardIndex, isMainLogic);
		if (IsEnd())
			return;
		AddUsedCard(_card, false, !gameLogic.IsOurTeam(unit.team), true);
		Apply();
	}

	private void Apply()
	{
		if (_reload)
			_unit.Reload(_card, _slotIndex);
		else
			_unit.Equip(_card, _slotIndex);
		_isEnd = true;
	}

	public override void Update()
	{
	}

	public override bool CanBeCanceled()
	{
		return false;
	}

	public override void OnServerResponse(AbstractResponse response)
	{
		if (response.code == OperationCodes.UseCard && !IsEnd())
			Apply();
	}

	public override void OnServerEvent(AbstractEvent e)
	{
	}
}
