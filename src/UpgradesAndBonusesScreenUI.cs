/*
 * A hub screen whose two handlers open the armor and gene upgrade screens through ActivateScreen.
 */
using UnityEngine;

public class UpgradesAndBonusesScreenUI : SwitchableScreen
{
	public SwitchableScreen armorUpgradeScreen;
	public SwitchableScreen geneUpgradeScreen;

	public void OnOpenArmorUpgrade()
	{
		ActivateScreen(armorUpgradeScreen);
	}

	public void OnOpenGeneUpgrade()
	{
		ActivateScreen(geneUpgradeScreen);	
	}

	protected override void Prepare()
	{
	}
}
