/*
 * Armor unlock flow shared by screens. When the lobby allows buying armor, it shows a confirm
 * dialog and checks that the player has enough cash for the price. It then unlocks the armor and
 * saves locally, and plays the lock animation if a lock object is given. Finally it notifies the
 * caller, the server and analytics.
 */
using System;

using UnityEngine;

using SelroVan.GameData;
using SelroVan.Operations;


public static class UnlockArmorUtil
{
	public static void Open(Action<AccountData.ArmorType> unlockCallback, AccountData.ArmorType armorType, GameObject armorLock)
	{
		if (!LobbyUI.IsLobbyActionAvailable(MissionData.LobbyActions.BuyArmor))
			return;

		LobbyUI.ShowArmorUnlockDialog(armorType, () => OnUnlockConfirm(unlockCallback, armorType, armorLock));
	}

	private static void OnUnlockConfirm(Action<AccountData.ArmorType> unlockCallback, AccountData.ArmorType armorType, GameObject armorLock)
	{
		CreditsUtil.CheckEnoughCash(OperationsCalculator.GetArmorUnlockPrice(armorType), () => PerformUnlock(unlockCallback, armorType, armorLock));
	}

	private static void PerformUnlock(Action<AccountData.ArmorType> unlockCallback, AccountData.ArmorType armorType, GameObject armorLock)
	{
		AccountUtils.UnlockArmor(ServerRequest.account, armorType);
		Utils.SaveAccount();

		// With a lock object, the callback waits for the lock animation to end; without one, it
		// runs at once.
		if (armorLock != null)
		{
			ArmorLockUI armorLockable = armorLock.GetComponent<ArmorLockUI>();
			if (unlockCallback != null)
			{
				armorLockable.animEndCallback = () => unlockCallback(armorType);
			}
			armorLockable.LaunchAnimation();
		}
		else if (unlockCallback != null)
		{
			unlockCallback(armorType);
		}
		
		ServerRequest.UnlockArmor(armorType);

		SingletonCrossScene<AnalyticsHelper>.Instance().OnUnlockArmor(armorType);
	}
}
