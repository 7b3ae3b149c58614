/*
 * Defines numeric operation codes, plus a small error enum. Every code carries an explicit value,
 * so declaration order does not set the numbers.
 */
namespace SelroVan.Operations
{
	public enum OperationCodes
	{
		AbortGame 					= 0,
		ChangeUnitDirection			= 1,
		ClientReady					= 2,
		PlayerReadyForTurn			= 3,
		DropCards					= 4,
		EndTurn						= 5,
		
		FinishMateRest	            = 17,	
		Login			            = 19,
		
		/// <summary>
		/// Numbering resumes at 6 after EndTurn = 5. The entries in this block therefore cover the
		/// contiguous run 0 through 10.
		/// </summary>
		ReconnectGame 				= 6,
		ReserveQteTime				= 7,
		RestartGame					= 8,
		ReviveMainHero				= 9,
		UseCard						= 10,
		
		/// <summary>
		/// 11 is one past UseCard = 10, so it equals the number of codes from 0 to 10. The next
		/// block starts at 12.
		/// </summary>
		GAME_OPERATIONS_COUNT		= 11,

		/// <summary>
		/// Lobby operations
		/// </summary>
		AbortMatchMaking		    = 12,	
		Authorize					= 13,
		ConvertCash					= 14,	
		CraftCards					= 15,
		DisassembleCard				= 16,	

		GetDailyReward              = 18,	
		ModifyDeck					= 20,		
		OpenBooster                 = 21,	
		PurchaseCash                = 22,
		RedeemPromoCode 			= 23,	
		SelectUpgrades	            = 24,	
		StartGame                   = 25,	
		UnlockAddon	                = 26,	
		UnlockArmor                 = 27,	
		UnlockUpgradeSlot	        = 28,	
		UpdateLegendaryPlace		= 29,
		UpgradeCards                = 30,	
		UpgradeMate                 = 31,
		UpdateDiscounts				= 32,
		ReceiveAchievement			= 33,
		ReceiveSuggestion			= 34,
		ShowSuggestion				= 35,
		LogEvent					= 36,		
	};

	/// <summary>
	/// The members have implicit values: None is 0, Failed is 1 and AnotherResponsePending is 2.
	/// </summary>
	public enum OperationError
	{
		None,
		Failed,
		AnotherResponsePending
	}
}
