/*
 * Lets the server play a team with AI. It learns its team from the game-ready event. On each turn
 * event for one of its units, it points a shared Brain at that unit and executes the operation the
 * Brain returns.
 */
using SelroVan.Events;
using SelroVan.GameData;
using SelroVan.GameEvents;
using SelroVan.GameOperations;
using SelroVan.Operations;
using SelroVan.AI;

namespace SelroVan
{
	public class AIUser : AbstractUser
	{
		private Brain brain;
		private readonly ServerGameLogic _serverLogic;
		/// <summary>
		/// Stays 0 until a GameReady event sets it, so GameReady must arrive before any turn
		/// events.
		/// </summary>
		private int _team;
		
		#region ABSTRACT_USER
		
		public override AccountData GetAccountData()
		{
			return null;
		}
		
		public override bool IsAi()
		{
			return true;
		}
		
		public override void SendServerEvent (AbstractEvent e)
		{
			if (e.id == EventId.UnitTurn) {
				UnitTurnEvent unitTurn = (UnitTurnEvent)e;
				
				ServerUnit turnOwner = _serverLogic.GetLevel().FindUnit(unitTurn.unitId);
				
				if (turnOwner != null && turnOwner.team == _team) {
					// The Brain is created once, on the first owned turn, and reused for later
					// units.
					if (brain == null) {
						brain = new Brain(_serverLogic.GetLevel());
					}
					
					brain.SetUnit(turnOwner);
					PlayerReadyForTurn readyForMove = new PlayerReadyForTurn();
					MakeMove ();
				}
			}
			
			if (e.id == EventId.GameReady) {
				GameReadyEvent readyEvent = (GameReadyEvent) e;
				_team = readyEvent.team;
				return;
			}
		}
		
		#endregion ABSTRACT_USER
		
		/// <summary>
		/// Requires brain to exist, which holds only after an owned UnitTurn has been handled.
		/// </summary>
		public void MakeMove() 
		{
			AbstractGameOperation op = brain.Think (false);
			ServerRequest.ExecuteGameOperation (op);
		}
	}
}
