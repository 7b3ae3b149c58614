/*
 * Lists the squad. On first preparation each mate widget is bound to this screen and to the mate
 * whose enum value equals its array index. Every activation refreshes the widgets, and a mate
 * click sets up the upgrade screen and then switches to it.
 */
using UnityEngine;

using SelroVan.GameData;
using SelroVan.Operations;


public class SquadScreenUI : SwitchableScreen
{
	public SquadScreenMateUI[] mateInterfaces;
	
	public SquadUpgradeScreenUI upgradeScreen;

	protected override void Prepare()
	{
		windowFrame.SetLeftButtonListener(this.gameObject, BACK_FUNCTION_NAME);
		windowFrame.SetHexBorderVisible(false);
		
		for (int i = 0; i < mateInterfaces.Length; i++)
		{
			mateInterfaces[i].Setup(this, (AccountData.Mate)i);
		}
	}

	protected override void OnActivated()
	{
		for (int i = 0; i < mateInterfaces.Length; i++)
		{
			mateInterfaces[i].UpdateInfo();
		}
	}

	public void OnMateUpgradesClick(AccountData.Mate mate)
	{
		// Setup runs before activation so that the upgrade screen's OnActivated already sees the
		// chosen mate.
		upgradeScreen.Setup(mate);
		
		ActivateScreen(upgradeScreen);
	}
}
