/*
 * Base contract for a game participant: account data, event delivery and an AI flag.
 */
using SelroVan.Events;
using SelroVan.GameData;

namespace SelroVan
{
	public abstract class AbstractUser
	{
		public bool isAFK;
		
		public abstract AccountData GetAccountData();
		
		public abstract void SendServerEvent (AbstractEvent e);
		
		public abstract bool IsAi();
	}
}
